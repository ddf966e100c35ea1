using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Validation;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.Dialog
{
    /// <summary>
    /// Confirmation dialog of a billing item: the sale line, an optional set-up fee line and, for
    /// recurring items, the contact the confirmation e-mail goes to (which can be changed).
    /// The owning billing screen fills it and wires ConfirmCommand and ChangeCustomerCommand.
    /// </summary>
    public class BillingDialogViewModel : BaseDialogViewModel
    {
        private readonly string _emailConfirmationMessage;
        private readonly TelemetryEventId _telemetryEventId;
        private readonly EmailValidationRule<string> _emailRule = new EmailValidationRule<string>();
        private string _additionalSale;
        private string _contactSelected;
        private string _email;
        private bool _isRecurring;
        private string _saleDescription;
        private string _description;

        public BillingDialogViewModel(INavigationService navigationService, string emailConfirmationMessage, TelemetryEventId telemetryEventId)
        {
            _emailConfirmationMessage = emailConfirmationMessage;
            _telemetryEventId = telemetryEventId;
            Category = CategoryType.BillingAndPayments;
        }

        public override TelemetryEventId TelemetryEventId => _telemetryEventId;

        public AsyncCommand ConfirmCommand { get; set; }

        public AsyncCommand ChangeCustomerCommand { get; set; }

        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }

        public string SaleDescription
        {
            get => _saleDescription;
            set => SetProperty(ref _saleDescription, value);
        }

        /// <summary>
        /// The set-up fee line; the fee block is shown only while it has text.
        /// </summary>
        public string AdditionalSale
        {
            get => _additionalSale;
            set
            {
                if (SetProperty(ref _additionalSale, value))
                {
                    OnPropertyChanged(nameof(AdditonalFeeVisible));
                }
            }
        }

        public bool AdditonalFeeVisible => !string.IsNullOrEmpty(AdditionalSale);

        public bool IsRecurring
        {
            get => _isRecurring;
            set
            {
                if (SetProperty(ref _isRecurring, value))
                {
                    OnPropertyChanged(nameof(IsValidEmail));
                }
            }
        }

        public string ContactSelected
        {
            get => _contactSelected;
            set => SetProperty(ref _contactSelected, value);
        }

        public string Email
        {
            get => _email;
            set
            {
                if (SetProperty(ref _email, value))
                {
                    OnPropertyChanged(nameof(IsValidEmail));
                    OnPropertyChanged(nameof(EmailConfirmationMessage));
                }
            }
        }

        /// <summary>
        /// The e-mail text of the owning screen; a "{0}" in it is replaced by the contact e-mail.
        /// </summary>
        public string EmailConfirmationMessage => string.Format(_emailConfirmationMessage ?? string.Empty, Email);

        /// <summary>
        /// A recurring item sends its confirmation by e-mail, so it can be confirmed only with a
        /// well-formed contact e-mail. One-off items show no e-mail and need none.
        /// </summary>
        public bool IsValidEmail => !IsRecurring || (!string.IsNullOrWhiteSpace(Email) && _emailRule.Validate(Email));
    }
}
