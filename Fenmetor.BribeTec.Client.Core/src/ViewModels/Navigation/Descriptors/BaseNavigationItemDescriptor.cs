/*
 * Describes navigation menu entries: each one supplies an Id, a telemetry root, an authorization
 * flag and the action to run when its menu item is selected. The defaults here are Id 0, no
 * telemetry root, always authorized, and selection handlers that do nothing. The generic helper
 * first looks for an account context. If one exists, it calls CheckIsAccountBlocked, which works
 * out a centre and shows the blocked-account dialog, and then it may stop before navigating. With
 * no context, the user is sent to the customer picker instead, carrying the intended target's type
 * name.
 */
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.ViewModels;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors
{
    public class BaseNavigationItemDescriptor : INavigationItemDescriptor
    {
        /// <summary>
        /// Protected so that derived descriptors can navigate and show dialogs directly without
        /// going through the helper methods.
        /// </summary>
        protected readonly INavigationService _navigationService;
        protected readonly ITranslator _translator;
        protected readonly IDialogService _dialogService;
        protected readonly IApiService _managerService;

        public BaseNavigationItemDescriptor(INavigationService navigationService,
            IApiService managerService,
            ITranslator translator,
            IDialogService dialogService)
        {
            _navigationService = navigationService;
            _managerService = managerService;
            _translator = translator;
            _dialogService = dialogService;
        }

        /// <summary>
        /// With only a getter and no initializer, the base Id is 0; concrete descriptors override
        /// it with their own fixed value.
        /// </summary>
        public virtual int Id { get; }

        public virtual TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.None;

        public virtual bool IsAuthorized => true;

        /// <summary>
        /// Empty default; a derived descriptor must override this (or call the generic overload)
        /// for selecting its item to do anything.
        /// </summary>
        public virtual async Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
        }

        public virtual async Task ReplaceDetailPageOnItemSelected()
        {
        }

        /// <summary>
        /// shouldNavigateWithBlockedAccount only controls whether navigation continues after a
        /// blocked account is found; the blocked dialog is shown in either case.
        /// </summary>
        protected virtual async Task NavigateOnItemSelected<TViewModel>(NavigationItem navigationItem, bool shouldNavigateWithBlockedAccount = false)
                    where TViewModel : IViewModel
        {
            // ConfigureAwait(false) here and below means the rest of the method may continue off
            // the calling context.
            var contextObject = await _navigationService.GetViewContext<AccountContext>().ConfigureAwait(false);

            if (contextObject != null)
            {
                var accountIsBlocked = await CheckIsAccountBlocked(contextObject).ConfigureAwait(false);

                // Stops here after the dialog from CheckIsAccountBlocked has already been shown,
                // so a blocked account sees the message but stays on the current page.
                if (accountIsBlocked && !shouldNavigateWithBlockedAccount)
                {
                    return;
                }

                // The selected menu item is handed to the target view model under the key
                // "navigationItem".
                var navigationParameters = new NavigationParameters
                {
                    { "navigationItem", navigationItem }
                };

                await _navigationService.NavigateAsync<TViewModel>(navigationParameters).ConfigureAwait(false);
            }
            else
            {
                // With no account context the user must pick a customer first; the target is
                // passed by simple type name, e.g. TViewModel = ExpenseInquiryViewModel gives
                // "ExpenseInquiryViewModel" under "navigationParameter".
                var navigationParameters = new NavigationParameters
                {
                    { "navigationItem", navigationItem },
                    { "navigationParameter", typeof(TViewModel).Name }
                };

                await _navigationService.NavigateAsync<CustomerPickerViewModel>(navigationParameters, false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Returns true only when the context, its SelectedAccount and IsBlocked are all non-null
        /// and IsBlocked is true; any null along the chain gives false with no dialog.
        /// </summary>
        protected async Task<bool> CheckIsAccountBlocked(AccountContext contextObject)
        {
            if (contextObject?.SelectedAccount?.IsBlocked == true)
            {
                // The centre comes from the Centre view context first and falls back to the user's
                // HomeCentre; it stays null if both are missing or the manager service or user is
                // null.
                var selectedCenter = await _navigationService.GetViewContext<Location>(ContextType.Centre).ConfigureAwait(false)
                ?? _managerService?.User?.HomeCentre;

                await ShowAccountIsBlockedMessage(selectedCenter).ConfigureAwait(false);

                return true;
            }

            return false;
        }

        protected async Task ShowAccountIsBlockedMessage(Location selectedCenter)
        {
            // The detailed message is used only when the centre has HasPsp and its Options enable
            // SOA; a null centre, null Options or either flag false selects the plain
            // "AccountBlocked" text.
            var accountBlockedMessage = selectedCenter?.HasPsp == true && selectedCenter?.Options?.IsSoaEnabled == true
                ? _translator.Translate("AccountBlockedHasPspAndSoaEnabled")
                : _translator.Translate("AccountBlocked");

            // Title, message and button text are all translated keys; the dialog is awaited before
            // CheckIsAccountBlocked returns true.
            await _dialogService.DisplayMessage(_translator.Translate("AccountBlockedTitle"), accountBlockedMessage,
                    _translator.Translate("Ok")).ConfigureAwait(false);
        }
    }
}
