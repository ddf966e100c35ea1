/*
 * Shows one page of IT ticket form fields taken from the ticketing service, checks them, and
 * writes the entered values back. It then moves to either another instance of this page or the
 * confirmation page. The constructor pulls the current page of fields straight away, with the
 * start and end indexes that place them, and listens to each field's value so Continue can be
 * re-evaluated. Continuing validates the fields, stores them under those indexes, detaches the
 * listeners and asks the service whether the workflow is complete. A page made of a single file
 * field gets that field's description as its title, plus the configured size limit.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Diagnostics;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.ItTicketing
{
    public class WorkflowViewModel : BaseViewModel
    {
        private readonly IItTicketingService _itTicketingService;
        private readonly IConfiguration _configuration;

        private ObservableCollection<UiFieldMetadata> _screenFields;
        /// <summary>
        /// The range reported by GetNextFields is handed back unchanged to UpdateCurrentFieldsData,
        /// so the service can place this page's values.
        /// </summary>
        private int _endIndex;
        private int _startIndex;
        private string _formTitle;

        public WorkflowViewModel(
            INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService apiService,
            IToastMessageHelper toastMessageHelper,
            ITranslator translatorService,
            IDialogService dialogService,
            IItTicketingService itTicketingService,
            ITelemetryService telemetryService,
            IConfiguration configuration)
            : base(navigationService, navigationStore, apiService, toastMessageHelper, translatorService, telemetryService, dialogService)
        {
            _itTicketingService = itTicketingService;
            _configuration = configuration;
            Title = Translator.Translate("ITHelpdesk");
            ContinueCommand = new AsyncCommand(ExecuteContinueCommand, () => CanExecuteContinue);
            // Fields are loaded in the constructor, so each new instance shows the next page the
            // service hands out.
            GetScreenFields();
        }

        public AsyncCommand ContinueCommand { get; set; }

        /// <summary>
        /// Only the busy flag gates Continue; field validity is checked when the command runs.
        /// </summary>
        public bool CanExecuteContinue => !IsBusy;

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.ViewedItTicketingSubmitRequestFormFiller;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.TapsItTicketingQueues;

        public string FormTitle
        {
            get { return _formTitle; }
            set
            {
                SetProperty(ref _formTitle, value);
            }
        }

        public ObservableCollection<UiFieldMetadata> ScreenFields
        {
            get { return _screenFields; }
            set
            {
                // ContainsFileField depends on the collection, so it is announced only when the
                // collection reference actually changes.
                if (SetProperty(ref _screenFields, value))
                {
                    OnPropertyChanged(nameof(ContainsFileField));
                }
            }
        }

        /// <summary>
        /// Reads "maximumFileSizeBytes" from configuration on each access; a missing or non-numeric
        /// value yields 0.
        /// </summary>
        public int MaximumFileSize => int.TryParse(this._configuration.GetString("maximumFileSizeBytes"), out int result) ? result : 0;

        public bool ContainsFileField => this.ScreenFields?.OfType<FileFieldMetaData>().Any() ?? false;

        public override async Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatingToAsync(navigationParameters);
            if (navigationParameters.TryGetValue("navigationItem", out NavigationItem navigationItem))
            {
                NavigationItem = navigationItem;
            }

            // Centre and Customer views load a cached context for the item's category.
            // NavigationItem must already be set by this point, either from the parameters or from
            // an earlier visit.
            if (Category == CategoryType.Centre || Category == CategoryType.Customer)
            {
                this.Context = await GetCachedContext(NavigationItem.Category).ConfigureAwait(false);
            }
        }

        protected override Task SetIsBusy(bool busy)
        {
            // The continuation is not guaranteed to run on the UI thread, so the command refresh
            // is posted to the main thread.
            return base.SetIsBusy(busy).ContinueWith(task =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ContinueCommand?.ChangeCanExecute();
                });
            });
        }

        private void GetScreenFields()
        {
            var screenFields = this._itTicketingService.GetNextFields();
            FileFieldMetaData fileField = null;
            if (screenFields != null)
            {
                ScreenFields = new ObservableCollection<UiFieldMetadata>(screenFields.FieldsMetadata);
                this._startIndex = screenFields.StartingIndex;
                this._endIndex = screenFields.EndingIndex;
                foreach (var screenField in ScreenFields)
                {
                    // Listeners are attached to each field's Value object and are removed in
                    // ExecuteContinueCommand once the page is submitted.
                    screenField.Value.PropertyChanged += Value_PropertyChanged;
                }

                // Only a page with exactly one field, and that field a file field, gets the
                // special title. For example, a required field described as "Attachment" produces
                // the title "Attachment*".
                if (ScreenFields?.Count == 1 && (fileField = ScreenFields.First() as FileFieldMetaData) != null)
                {
                    FormTitle = fileField.Required ? $"{fileField.Description}*" : fileField.Description;
                    fileField.MaximumFileSize = this.MaximumFileSize;
                }
            }
        }

        private void Value_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only changes to a property named Value refresh Continue; other property changes on
            // the value are ignored.
            if (e.PropertyName == nameof(UiFieldMetadata.Value))
            {
                ContinueCommand?.ChangeCanExecute();
            }
        }

        private async Task ExecuteContinueCommand()
        {
            await this.SetIsBusy(true).ConfigureAwait(false);
            try
            {
                // Any invalid field keeps the user on this page with the listeners still attached,
                // and the finally block still clears the busy flag.
                if (this.ScreenFields.Where(x => !x.IsValid).Count() > 0)
                {
                    return;
                }

                // Values are written back before the completeness check, so IsCompleted sees this
                // page's input.
                _itTicketingService.UpdateCurrentFieldsData(this.ScreenFields, _startIndex, _endIndex);

                foreach (var screenField in this.ScreenFields)
                {
                    screenField.Value.PropertyChanged -= Value_PropertyChanged;
                }

                var isComplete = this._itTicketingService.IsCompleted();
                var parameters = new NavigationParameters
                {
                    { "navigationItem", NavigationItem }
                };

                // When the service reports that more fields remain, a new WorkflowViewModel is
                // pushed, and its constructor pulls the next page.
                if (isComplete)
                {
                    await NavigationService.NavigateAsync<ConfirmationViewModel>(parameters).ConfigureAwait(false);
                }
                else
                {
                    await NavigationService.NavigateAsync<WorkflowViewModel>(parameters).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                // A failure is tracked, the user sees a translated error dialog, and the page
                // stays on screen.
                Diagnostics.Telemetry.TrackError(ex);
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("ErrorOccurred"), Translator.Translate("Ok")).ConfigureAwait(false);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }
    }
}
