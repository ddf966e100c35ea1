/*
 * Drives a screen that previews an agreement PDF and emails it either to the customer contact or
 * to an internal user. Navigation parameters fill the contact, action, agreement, order id,
 * selected user and configuration before the page appears, and arrival sends the user back when
 * the cached context has no selected account. Preview downloads the PDF once, keeps its temporary
 * path and opens it on the main thread. Both send commands build a default recipient, show the
 * shared confirmation dialog, then fetch the order, set its status and recipient fields and save
 * it. Command availability depends on Agreement, OsaConfiguration and IsBusy, so their setters and
 * SetIsBusy re-raise CanExecute.
 */
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.UserConfirmationDialog;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.AmendAgreement;
using Fenmetor.BribeTec.Common.Data.AmendAgreement.Dto;
using Fenmetor.BribeTec.Common.Data.AmendAgreement.Enum;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Diagnostics.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement
{
    public class PreviewAgreementViewModel : SubBaseViewModel
    {
        private readonly IFileHelper _fileHelper;
        private readonly IOpenFile _openFile;
        private readonly IFileService _fileService;

        private readonly IUsersService _usersService;
        private readonly IPermissionsService _permissionsService;
        private readonly IUserConfirmationDialogResult _userConfirmationDialogResult;
        private Contact _contact;
        private Agreement _agreement;
        private string _orderId;
        private SelectUserItem _currentSelectedUser;
        private OsaConfiguration _osaConfiguration;
        private AmendAgreementAction _action;

        /// <summary>
        /// Path of the downloaded preview PDF. While it is set, later previews reuse the file
        /// instead of downloading again. It is cleared when the file is found missing.
        /// </summary>
        private string _savedPath;

        public PreviewAgreementViewModel(IBaseServiceProvider baseServiceProvider,
            IFileHelper fileHelper,
            IOpenFile openFile,
            IFileService fileService,
            IUsersService usersService,
            IPermissionsService permissionsService,
            IUserConfirmationDialogResult userConfirmationDialogResult)
            : base(baseServiceProvider)
        {
            Title = Translator.Translate("PreviewAgreement");
            Category = CategoryType.Agreement;

            _usersService = usersService;
            _fileHelper = fileHelper;
            _openFile = openFile;
            _fileService = fileService;
            _permissionsService = permissionsService;
            _userConfirmationDialogResult = userConfirmationDialogResult;

            // These predicates read IsBusy, Agreement and OsaConfiguration, which do not notify
            // the commands by themselves, so the property setters and SetIsBusy call
            // ChangeCanExecute.
            CloseCommand = new AsyncCommand(ExecuteCloseCommandAsync, () => !IsBusy);
            SendToMeCommand = new AsyncCommand(ExecuteSendToMeCommandAsync, () => CanExecuteSendToMe);
            PreviewCommand = new AsyncCommand(ExecutePreviewCommandAsync, () => Agreement != null && !IsBusy);
            SendToCustomerCommand = new AsyncCommand(ExecuteSendToCustomerCommandAsync, () => CanExecuteSendToCustomer);
        }
        public AsyncCommand CloseCommand { get; }
        public AsyncCommand SendToMeCommand { get; }
        public AsyncCommand PreviewCommand { get; }
        public AsyncCommand SendToCustomerCommand { get; }
        public override Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryEventId TelemetryEventId => TelemetryEventId.PreviewAgreement;
        public override Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.SmartSearch;
        public Contact Contact
        {
            get => _contact;
            set => SetProperty(ref _contact, value);
        }

        public AmendAgreementAction Action
        {
            get => _action;
            set => SetProperty(ref _action, value);
        }

        public Agreement Agreement
        {
            get => _agreement;
            set
            {
                // SetProperty returns true only when the value actually changed, so the commands
                // are re-evaluated only then.
                if (SetProperty(ref _agreement, value))
                {
                    SendToMeCommand.ChangeCanExecute();
                    PreviewCommand.ChangeCanExecute();
                    SendToCustomerCommand.ChangeCanExecute();
                }
            }
        }

        public OsaConfiguration OsaConfiguration
        {
            get => _osaConfiguration;
            set
            {
                if (SetProperty(ref _osaConfiguration, value))
                {
                    SendToCustomerCommand?.ChangeCanExecute();
                    SendToMeCommand?.ChangeCanExecute();
                }
            }
        }

        /// <summary>
        /// Sending to the customer needs the configuration's External flag to be true; a null
        /// configuration disables it.
        /// </summary>
        private bool CanExecuteSendToCustomer => Agreement != null && !IsBusy && OsaConfiguration?.External == true;
        /// <summary>
        /// Sending to oneself needs Internal or Print; for example Internal false and Print true
        /// enables it, while a null configuration disables it.
        /// </summary>
        private bool CanExecuteSendToMe => Agreement != null && !IsBusy && OsaConfiguration != null && (OsaConfiguration.Internal || OsaConfiguration.Print);
        public override async Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatingToAsync(navigationParameters);

            // The context is loaded before the parameters are read, so OnNavigatedToAsync can
            // check its selected account. Each parameter is optional, and a missing key leaves the
            // earlier value in place.
            Context = await GetCachedContext(CategoryType.Customer).ConfigureAwait(false);

            if (navigationParameters.TryGetValue("contact", out Contact contact))
            {
                Contact = contact;
            }

            if (navigationParameters.TryGetValue("action", out AmendAgreementAction action))
            {
                Action = action;
            }

            if (navigationParameters.TryGetValue("agreement", out Agreement agreement))
            {
                Agreement = agreement;
            }

            // The order id and selected user go straight into fields because no command predicate
            // reads them, so no refresh is needed.
            if (navigationParameters.TryGetValue("orderId", out string orderId))
            {
                _orderId = orderId;
            }

            if (navigationParameters.TryGetValue("selectedUser", out SelectUserItem currentSelectedUser))
            {
                _currentSelectedUser = currentSelectedUser;
            }

            if (navigationParameters.TryGetValue("breOsaConfigurationMetadata", out OsaConfiguration osaConfiguration))
            {
                OsaConfiguration = osaConfiguration;
            }
        }

        public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            // GetContactsAsync needs the selected account id, so without one the page goes back
            // and skips the base navigation.
            if (string.IsNullOrEmpty(Context?.SelectedAccount?.Id))
            {
                await NavigationService.NavigateBackToAsync<NavigationItemViewModel>().ConfigureAwait(false);
                return;
            }

            await base.OnNavigatedToAsync(navigationParameters);
        }

        /// <summary>
        /// Loads the account's contacts and maps them to SelectUserItem. It filters by a
        /// case-insensitive substring match on first name, last name or email; for example "ann"
        /// matches "Joanna". It returns null when there are no contacts or when any exception
        /// occurs, after tracking that exception. Send-to-customer passes it to the dialog as the
        /// user loader.
        /// </summary>
        public async Task<IEnumerable<SelectUserItem>> GetContactsAsync(string searchParam)
        {
            try
            {
                IEnumerable<Contact> result = await ManagerService.GetContactsByAcccountId(Context.SelectedAccount.Id).ConfigureAwait(false);

                if (result == null || !result.Any())
                {
                    return null;
                }

                // Select is deferred, so the mapping runs again each time the returned sequence is
                // enumerated.
                var userList = result.Select(user => new SelectUserItem()
                {
                    Id = user.Id,
                    FirstName = user.FirstName,
                    LastName = user.LastName,
                    EmailAddress = user.Email,
                    IsActive = user.IsActive
                });

                if (string.IsNullOrEmpty(searchParam))
                {
                    return userList;
                }

                var filter = searchParam.ToLowerInvariant();

                // The null-conditional combined with == true treats a null name or email as no
                // match.
                return userList.Where(k => k.FirstName?.ToLowerInvariant().Contains(filter) == true ||
                                           k.LastName?.ToLowerInvariant().Contains(filter) == true ||
                                           k.EmailAddress?.ToLowerInvariant().Contains(filter) == true);
            }
            catch (Exception exception)
            {
                await TelemetryService.TrackError(exception);
                return null;
            }
        }

        public async Task ExecutePreviewCommandAsync()
        {
            try
            {
                // A denied permission shows a message and returns, and the finally block still
                // clears the busy flag.
                if (!await _permissionsService.RequestStoragePermission())
                {
                    await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("AccessDenied"), Translator.Translate("Ok")).ConfigureAwait(false);
                    return;
                }
                await SetIsBusy(true).ConfigureAwait(false);

                // Save the file
                if (string.IsNullOrEmpty(_savedPath))
                {
                    // The file name is built from the current UTC time down to milliseconds.
                    string timestamp = DateTime.UtcNow.ToString("MM.dd.yyyy hh.mm.ss.fff");
                    string sourceFileName = $"Agreement {timestamp}.pdf";
                    string filePath = _fileHelper.GetTemporaryFilePath(sourceFileName);

                    // Get binary file from endpoint
                    byte[] agreementDocument = await ManagerService.GetAgreementPreview(_orderId).ConfigureAwait(false);
                    // A null or empty download is turned into an exception, so the outer catch
                    // reports it and _savedPath stays unset for the next try.
                    if (agreementDocument == null || agreementDocument.Length == 0)
                    {
                        throw new Exception("No preview agreement file has been downloaded");
                    }

                    _fileService.WriteAllBytes(filePath, agreementDocument);
                    // The path is recorded only after the write succeeds.
                    _savedPath = filePath;
                }

                // Open the file
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // A cached file that has since disappeared clears the path, so the next
                    // preview downloads again; this attempt opens nothing.
                    if (!_fileService.CheckIfExist(_savedPath))
                    {
                        _savedPath = null;
                        return;
                    }

                    try
                    {
                        await _openFile.OpenFileAsync(_savedPath, "application/pdf").ConfigureAwait(false);
                    }
                    catch (Exception openException)
                    {
                        await TelemetryService.TrackError(openException);
                        await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("PreviewAgreementErrorMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
                    }
                });
            }
            catch (Exception ex)
            {
                await TelemetryService.TrackError(ex);
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("PreviewAgreementErrorMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Re-raises CanExecute for all four commands once the base busy change completes. The
        /// refresh is posted to the main thread because the continuation may run on a pool thread.
        /// The returned task completes after posting, not after the refresh itself.
        /// </summary>
        protected override Task SetIsBusy(bool busy)
        {
            return base.SetIsBusy(busy).ContinueWith(task =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    SendToMeCommand?.ChangeCanExecute();
                    SendToCustomerCommand?.ChangeCanExecute();
                    PreviewCommand?.ChangeCanExecute();
                    CloseCommand?.ChangeCanExecute();
                });
            });
        }

        /// <summary>
        /// Only ArgumentException is caught here; any other exception propagates out of the
        /// command.
        /// </summary>
        private async Task ExecuteCloseCommandAsync()
        {
            try
            {
                await NavigationService.NavigateBackToAsync<NavigationItemViewModel>().ConfigureAwait(false);
            }
            catch (ArgumentException exception)
            {
                await TelemetryService.TrackError(exception);
            }
        }
        /// <summary>
        /// Offers the current Contact as the default recipient, with the account's contacts as
        /// alternatives, and sets the status to Sent. Contact must be set before this runs.
        /// </summary>
        private async Task ExecuteSendToCustomerCommandAsync()
        {
            SelectUserItem currentSelectedContact = new SelectUserItem()
            {
                Id = Contact.Id,
                FirstName = Contact.FirstName,
                LastName = Contact.LastName,
                EmailAddress = Contact.Email,
                IsActive = Contact.IsActive
            };

            await SendEmailAsync(currentSelectedContact, GetContactsAsync, (int)AgreementStatus.Sent, Translator.Translate("SelectContact")).ConfigureAwait(false);
            // Telemetry is recorded whenever SendEmailAsync returns, including after a dismissed
            // dialog or a failed update, because SendEmailAsync handles those cases itself.
            TelemetryService.TrackActionEvent(new SendEmailToCustomerTelemetryAction(Contact?.Id, _orderId, Enum.GetName(typeof(AgreementStatus), AgreementStatus.Sent)));
        }

        /// <summary>
        /// The default recipient is the user passed in navigation, and the alternatives come from
        /// the internal users service. The status is SentToInternalUser when External is true and
        /// Created otherwise. The page identifier switches SendEmailAsync into its employee branch.
        /// </summary>
        private async Task ExecuteSendToMeCommandAsync()
        {
            SelectUserItem loggedInUser = new SelectUserItem()
            {
                Id = _currentSelectedUser.Id,
                FirstName = _currentSelectedUser.FirstName,
                LastName = _currentSelectedUser.LastName,
                EmailAddress = _currentSelectedUser.EmailAddress,
                IsActive = _currentSelectedUser.IsActive
            };

            await SendEmailAsync(loggedInUser, _usersService.GetInternalUsersAsync,
                    OsaConfiguration?.External == true ? (int)AgreementStatus.SentToInternalUser : (int)AgreementStatus.Created, string.Empty,
                    "selectEmployeeIdentifier").ConfigureAwait(false);

            TelemetryService.TrackActionEvent(new SendEmailToMeTelemetryAction(Contact?.Id, _orderId, Enum.GetName(typeof(AgreementStatus), AgreementStatus.Sent)));
        }

        /// <summary>
        /// Shared send flow: confirm the recipient, then update the order and report the result.
        /// The pageIdentifier decides whether the recipient is written as the internal user or as
        /// the order's contact. Failures are tracked and shown as a message instead of being
        /// rethrown.
        /// </summary>
        private async Task SendEmailAsync(SelectUserItem selectUserItem, Func<string, Task<IEnumerable<SelectUserItem>>> loadUsersFunc, int agreementStatusId, string selectUserPageTitle, string pageIdentifier = "")
        {
            try
            {
                var selectedUser = await TryDisplayUserConfirmationDialog(loadUsersFunc, selectUserItem,
                    selectUserPageTitle, pageIdentifier, TelemetryRootEventId).ConfigureAwait(false);

                // A null result means the dialog produced no user. The finally block still runs
                // SetIsBusy(false) on this early return.
                if (selectedUser == null)
                {
                    return;
                }

                await SetIsBusy(true).ConfigureAwait(false);

                // The order is fetched by id on every send and then modified and saved below.
                var order = await ManagerService.GetOrderById(_orderId).ConfigureAwait(false);
                order.AgreementStatusId = agreementStatusId;

                // This string has to match the identifier passed by ExecuteSendToMeCommandAsync
                // exactly, or the contact branch runs instead.
                if (pageIdentifier == "selectEmployeeIdentifier")
                {
                    // int.Parse throws on a non-numeric id; the catch below reports that as a send
                    // error.
                    order.InternalUserId = int.Parse(selectedUser.Id);
                    order.InternalEmails = new List<string> { selectedUser.EmailAddress };
                    order.AddUpdateExtendedData("EmployeeName", $"{selectedUser.FirstName} {selectedUser.LastName}");
                    order.AddUpdateExtendedData("EmployeeFirstName", selectedUser.FirstName);
                    order.AddUpdateExtendedData("EmployeeLastName", selectedUser.LastName);
                    order.AddUpdateExtendedData("IsEmployeeActive", selectedUser.IsActive.ToString());
                }
                else
                {
                    order.ContactId = selectedUser.Id;
                }

                // This entry is written in both branches before the order is saved.
                order.AddUpdateExtendedData("RenewalCommandName", "UpdateAgreementStatus");
                // When Options is null the flags are skipped and the order is still saved.
                if (order.Options != null)
                {
                    order.Options.CreateOrderActivity = true;
                    order.Options.IsManualRenewal = true;
                }

                var orderId = await ManagerService.UpdateOrder(order).ConfigureAwait(false);

                // An empty returned id counts as failure, so the page stays open with an error
                // message.
                if (string.IsNullOrEmpty(orderId))
                {
                    await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("RequestToSendAgreementErrorMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
                    return;
                }

                await DialogService.DisplayMessage(Translator.Translate("Success"), Translator.Translate("SendAgreementSuccessMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
                // The page goes back only after a successful update.
                await NavigationService.NavigateBackToAsync<NavigationItemViewModel>().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                await TelemetryService.TrackError(ex);
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("RequestToSendAgreementErrorMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// A single injected dialog result object serves both send commands. Initialize must run
        /// before DisplayAsync so each call gets its own loader, default user, title and
        /// identifier.
        /// </summary>
        private Task<SelectUserItem> TryDisplayUserConfirmationDialog(
            Func<string, Task<IEnumerable<SelectUserItem>>> getUsersFunc,
            SelectUserItem defaultUser,
            string selectUserPageTitle,
            string pageIdentifier,
            Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryRootEventId telemetryRootEventId)
        {
            _userConfirmationDialogResult.Initialize(NavigationService, getUsersFunc, defaultUser,
                selectUserPageTitle, pageIdentifier, telemetryRootEventId);

            return _userConfirmationDialogResult.DisplayAsync();
        }
    }
}
