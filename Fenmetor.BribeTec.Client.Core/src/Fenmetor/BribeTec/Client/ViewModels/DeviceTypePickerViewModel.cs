/*
 * Shows a fixed list of two localized device-type choices and hands the user's pick back to
 * whoever navigated here, through a TaskCompletionSource passed in the navigation parameters.
 * Picking an item completes that source with the chosen type and navigates back. Leaving the page
 * any other way completes it with DeviceType.None, and a failed back navigation faults it with the
 * exception. TrySetResult succeeds only once, so whichever of these happens first decides what the
 * caller receives.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Extensions;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Diagnostics;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.ViewModels
{
    public class DeviceTypePickerViewModel : BaseViewModel
    {
        private DeviceTypeChoice _selectedDeviceType;
        /// <summary>
        /// Belongs to the navigating caller and stays null if the navigation parameters did not
        /// supply one.
        /// </summary>
        private TaskCompletionSource<DeviceType> _selectDeviceTypeCompletionSource;
        private ObservableCollection<DeviceTypeChoice> _deviceTypes;

        public DeviceTypePickerViewModel(INavigationService navigationService,
            INavigationStore navigationStore,
            IAuthorizationService authorizationService,
            IDeviceTypeService deviceTypeService,
            ITranslator translator,
            ITelemetryService telemetryService,
            IDialogService dialogService)
            : base(navigationService, navigationStore, authorizationService as IApiService, null, translator, telemetryService, dialogService)
        {
            Category = CategoryType.DeviceTypePicker;

            // The command parameter is cast to DeviceTypeChoice, so the bound parameter must be
            // one of the items in DeviceTypes.
            ShowHelpCommand = new Command(async (deviceType) => await ExecuteShowHelpCommand((DeviceTypeChoice)deviceType).ConfigureAwait(false));
            // The lambda does not await the task, but ExecuteBackButtonPressedCommand catches its
            // own exceptions, so a failure is still recorded and passed to the caller.
            BackButtonPressedCommand = new Command(() => ExecuteBackButtonPressedCommand().ConfigureAwait(false));

            // Runs in the constructor, so the list exists before the page binds to it.
            InitDeviceTypes();
        }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.None;
        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.DeviceTypePicker;

        public DeviceTypeChoice SelectedDeviceType
        {
            get
            {
                return _selectedDeviceType;
            }
            set
            {
                // SetProperty returns true only when the value changes, so selecting the current
                // item again does not navigate a second time.
                if (SetProperty(ref _selectedDeviceType, value))
                {
                    // The returned task is not awaited, so the setter returns before navigation
                    // finishes.
                    SetSelectedDeviceType();
                }
            }
        }

        public ObservableCollection<DeviceTypeChoice> DeviceTypes
        {
            get
            {
                return _deviceTypes;
            }
            set
            {
                SetProperty(ref _deviceTypes, value);
            }
        }

        public ICommand ShowHelpCommand { get; }
        public ICommand BackButtonPressedCommand { get; }

        public override Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            // Only a value stored under this key with this exact type replaces the current source;
            // otherwise the earlier one is kept.
            if (navigationParameters.TryGetValue("selectDeviceTaskCompletionSource", out TaskCompletionSource<DeviceType> selectDeviceTask))
            {
                _selectDeviceTypeCompletionSource = selectDeviceTask;
            }

            return Task.CompletedTask;
        }

        public override async Task OnNavigatedFromAsync(INavigationParameters navigationParameters)
        {
            // Leaving without a pick gives the caller None; after a selection this call does
            // nothing because the source is already completed.
            _selectDeviceTypeCompletionSource?.TrySetResult(DeviceType.None);
        }

        /// <summary>
        /// Executes the back button pressed command.
        /// </summary>
        /// <returns>The back button pressed command async task.</returns>
        private async Task ExecuteBackButtonPressedCommand()
        {
            try
            {
                await NavigationService.NavigateBackAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Telemetry.TrackError(ex);
                // Faults the caller's awaiting task so it fails instead of waiting for a result
                // that will not come.
                _selectDeviceTypeCompletionSource?.TrySetException(ex);
            }
        }

        /// <summary>
        /// Sets the selected dtype.
        /// </summary>
        /// <returns>Async task.</returns>
        private async Task SetSelectedDeviceType()
        {
            // The result is set before navigating back, so the None that OnNavigatedFromAsync sets
            // during that navigation has no effect.
            _selectDeviceTypeCompletionSource.TrySetResult(SelectedDeviceType.DeviceType);
            await NavigationService.NavigateBackAsync(false).ConfigureAwait(false);
        }

        private void InitDeviceTypes()
        {
            // Select is lazy, so LocalizeItem runs once per item, when the ObservableCollection
            // constructor enumerates the sequence.
            var items = new[]
            {
                new DeviceTypeChoice(DeviceType.Computer),
                new DeviceTypeChoice(DeviceType.Phone),
            }.Select(x => LocalizeItem(x));

            DeviceTypes = new ObservableCollection<DeviceTypeChoice>(items);
        }

        private DeviceTypeChoice LocalizeItem(DeviceTypeChoice item)
        {
            // Each text field starts out holding a translation key and is overwritten in place
            // with the translated text; the same instance is returned.
            item.Title = Translator.Translate(item.Title);
            item.Description = Translator.Translate(item.Description);
            item.HelpText = Translator.Translate(item.HelpText);
            item.HelpTextTitle = Translator.Translate(item.HelpTextTitle);

            return item;
        }

        private async Task ExecuteShowHelpCommand(DeviceTypeChoice deviceTypeChoice)
        {
            // The help title and text were already translated by LocalizeItem, so only the button
            // label is translated here.
            await DialogService.DisplayMessage(deviceTypeChoice.HelpTextTitle, deviceTypeChoice.HelpText, Translator.Translate("Ok")).ConfigureAwait(false);
        }
    }
}
