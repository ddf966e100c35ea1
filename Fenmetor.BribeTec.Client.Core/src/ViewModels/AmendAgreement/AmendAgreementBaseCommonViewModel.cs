/*
 * Provides the shared base for amend-agreement screens. It receives the action, agreement and
 * contact through navigation parameters, holds validatable start and end date fields, and enables
 * a continue command only when validation passes and the view model is not busy.
 * OnNavigatingToAsync loads the cached customer context and copies the parameters into properties.
 * OnNavigatedToAsync then navigates back if there is no selected account id. Each validatable
 * field setter moves the IsValidChanged subscription from the old field to the new one, so a
 * validity change re-queries the continue command. Subclasses override Validate,
 * ExecuteContinueAsync and the telemetry ids to supply their own checks and submission.
 */
namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement
{
    #region using...
    using Fenmetor.BribeTec.Client.Core.Utils.Commands;
    using Fenmetor.BribeTec.Client.Core.Common;
    using Fenmetor.BribeTec.Client.Core.Extensions;
    using Fenmetor.BribeTec.Client.Core.Navigation;
    using Fenmetor.BribeTec.Client.Services;
    using Fenmetor.BribeTec.Common;
    using Fenmetor.BribeTec.Common.BusinessRuleEngine;
    using Fenmetor.BribeTec.Common.Data;
    using Fenmetor.BribeTec.Common.Data.AmendAgreement;
    using Fenmetor.BribeTec.Common.Data.AmendAgreement.Enum;
    using Fenmetor.BribeTec.Common.Data.Service;
    using Fenmetor.BribeTec.Common.Helpers;
    using Fenmetor.BribeTec.Common.Services;
    using Fenmetor.BribeTec.Common.Services.Configuration;
    using Fenmetor.BribeTec.Common.Telemetry;
    using Fenmetor.BribeTec.Common.TelemetryEvents;
    using Fenmetor.BribeTec.Common.Util.FormatSource;
    using Fenmetor.BribeTec.Diagnostics;
    using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.BreMetadata;
    using System;
    using System.Threading.Tasks;
    #endregion

    /// <summary>
    /// T is the business rule engine metadata type a subclass works with; this class only
    /// constrains it and leaves its use to subclasses.
    /// </summary>
    public abstract class AmendAgreementBaseCommonViewModel<T> : BaseViewModel where T: BreAmendAgreementBaseCommonMetadata
    {
        #region Const/Var

        private AmendAgreementAction _action;
        private Agreement _agreement;
        private Contact _contact;

        /// <summary>
        /// Held in a field so the setter can detach its IsValidChanged handler from the previous
        /// instance before swapping in a new one.
        /// </summary>
        private ValidatableBreProperty<BreDateTimeFieldProperty, DateTime?> _startDate;
        private ValidatableBreProperty<BreDateTimeFieldProperty, DateTime?> _endDate;

        #endregion Const/Var

        #region Constructor

        public AmendAgreementBaseCommonViewModel(INavigationService navigationService,
                INavigationStore navigationStore,
                IApiService apiManagerService,
                IToastMessageHelper toastMessageHelper,
                ITranslator translator,
                IConfiguration configuration,
                IBreMetadataFactory breMetadataFactory,
                IFormatSourceFactory formatSourceFactory,
                ITelemetryService telemetryService,
                IDialogService dialogService)
            : base(navigationService, navigationStore, apiManagerService, toastMessageHelper, translator, telemetryService, dialogService)
        {
            Configuration = configuration;
            BreMetadataFactory = breMetadataFactory;
            // Resolved once here; its format is read each time AgreementDescription is built and
            // when date fields are wrapped as validatable properties.
            ADateTimeFormatSource = formatSourceFactory.GetFormatSource<DateTime>();
            Category = CategoryType.ACT_Amend_offic;

            // Created last; the field setters call ContinueCommand.ChangeCanExecute without a null
            // check, so they rely on this command existing whenever they are assigned.
            ContinueCommand = new AsyncCommand(ExecuteContinueAsync, ()=> CanExecuteContinue);
        }

        #endregion Constructor

        #region Properties

        public abstract override TelemetryEventId TelemetryEventId { get; }

        public abstract override TelemetryRootEventId TelemetryRootEventId { get; }

        /// <summary>
        /// Gets the continue command.
        /// </summary>
        /// <value>
        /// The continue command.
        /// </value>
        public AsyncCommand ContinueCommand { get; }
        /// <summary>
        /// Gets the configuration.
        /// </summary>
        /// <value>
        /// The configuration.
        /// </value>
        public IConfiguration Configuration { get; }

        public IBreMetadataFactory BreMetadataFactory { get; }

        public IFormatSource ADateTimeFormatSource { get; }

        /// <summary> Gets or sets the contact. </summary>
        /// <value> The contact. </value>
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
                // IsVirtualOffice is derived from Agreement, so its change is raised only when a
                // different agreement instance is stored.
                if (SetProperty(ref _agreement, value))
                {
                    OnPropertyChanged(nameof(IsVirtualOffice));
                }
            }
        }

        public string AgreementDescription
        {
            get
            {
                // With no agreement, both null-conditional results are null and concatenate as
                // empty text, giving "From  to ".
                return "From " + Agreement?.StartDateTime.ToString(ADateTimeFormatSource.GetFormat()) +
                    " to " + Agreement?.EndDateTime.ToString(ADateTimeFormatSource.GetFormat());
            }
        }

        public ValidatableBreProperty<BreDateTimeFieldProperty, DateTime?> StartDate
        {
            get => _startDate;
            set
            {
                // Detaching first and attaching after the swap keeps exactly one handler on the
                // current field, even when the same instance is assigned again, and a replaced
                // field stops triggering re-evaluation.
                if (StartDate != null)
                {
                    StartDate.IsValidChanged -= ValidatableProperty_IsValidChanged;
                }
                if (SetProperty(ref _startDate, value))
                {
                    ContinueCommand.ChangeCanExecute();
                }
                if (StartDate != null)
                {
                    StartDate.IsValidChanged += ValidatableProperty_IsValidChanged;
                }
            }
        }

        public ValidatableBreProperty<BreDateTimeFieldProperty, DateTime?> EndDate
        {
            get => _endDate;
            set
            {
                if (EndDate != null)
                {
                    EndDate.IsValidChanged -= ValidatableProperty_IsValidChanged;
                }
                if (SetProperty(ref _endDate, value))
                {
                    ContinueCommand.ChangeCanExecute();
                }
                if (EndDate != null)
                {
                    EndDate.IsValidChanged += ValidatableProperty_IsValidChanged;
                }
            }
        }

        /// <summary>
        /// False when no agreement is set, because the null-conditional yields a null id, which
        /// never equals 10000.
        /// </summary>
        public bool IsVirtualOffice => Agreement?.ProductTypeId == 10000;

        public AmendAgreementConfirmationDialogViewModel AmendAgreementConfirmationDialogViewModel { get; set; }

        /// <summary>
        /// Because the default Validate returns true, continue is enabled whenever the view model
        /// is not busy unless a subclass overrides Validate.
        /// </summary>
        protected virtual bool CanExecuteContinue => Validate() && !IsBusy;

        #endregion Properties
        #region operator

        #endregion operator

        #region Base Class
        public async override Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            try
            {
                await base.OnNavigatingToAsync(navigationParameters).ConfigureAwait(false);

                // If this throws, the catch below skips all parameter reads and Context is not
                // updated.
                Context = await GetCachedContext(CategoryType.Customer).ConfigureAwait(false);

                // Each parameter is optional; an absent key leaves the property at its previous
                // value.
                if (navigationParameters.TryGetValue("action", out AmendAgreementAction action))
                {
                    Action = action;
                }
                if (navigationParameters.TryGetValue("agreement", out Agreement agreement))
                {
                    Agreement = agreement;
                }
                if (navigationParameters.TryGetValue("contact", out Contact contact))
                {
                    Contact = contact;
                }
            }
            catch (Exception ex)
            {
                // Errors are recorded rather than rethrown, so navigation proceeds with whatever
                // was set before the failure.
                Telemetry.TrackError(ex);
            }
        }

        public async override Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            // A missing context or account, or a null or empty account id, sends the user back to
            // the navigation item screen.
            if (string.IsNullOrEmpty(Context?.SelectedAccount?.Id))
            {
                await NavigationService.NavigateBackToAsync<NavigationItemViewModel>().ConfigureAwait(false);
            }
        }
        #endregion Base Class

        #region Virtual

        /// <summary>
        /// The default lets every input pass; subclasses override it to combine the validity of
        /// their own fields.
        /// </summary>
        protected virtual bool Validate() => true;

        /// <summary>
        /// Attached to every current validatable field, so any validity change re-queries
        /// CanExecuteContinue and updates the continue button.
        /// </summary>
        protected virtual void ValidatableProperty_IsValidChanged(object sender, EventArgs e)
        {
            ContinueCommand?.ChangeCanExecute();
        }
        #endregion Virtual

        #region Private

        protected virtual Task ExecuteContinueAsync()
        {
            // The default is a completed no-op; the Task<bool> is returned only as a Task, so
            // callers cannot see its value.
            return Task.FromResult(false);
        }
        #endregion Private
    }
}
