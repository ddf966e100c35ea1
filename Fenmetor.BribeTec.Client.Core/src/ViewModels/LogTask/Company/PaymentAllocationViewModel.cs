/*
 * Collects payment allocation details for the selected account, along with a proof-of-payment file
 * and a free-text description, and submits them as a CRM service request. InitializeAsync turns
 * the BRE metadata into validatable fields. It also wires each field's ValueChanged event so the
 * continue command re-checks CanExecuteContinue on every edit. The selected centre location
 * supplies the currency and price format shown with the amount. After the user confirms,
 * ExecuteSubmitCommandAsync builds a ServiceRequest whose XmlContent is generated from the current
 * field values, sends it with the optional file, and reports the outcome through telemetry and
 * dialogs; on success it navigates back to the category page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Fenmetor.BribeTec.Diagnostics;
using Fenmetor.BribeTec.Diagnostics.Events;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.LogTask.BreMetadata;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.BusinessRuleEngine;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Data.Validation;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.LogTask.Company
{
    /// <summary>
    ///     Forward a proof of payment to Finance.
    /// </summary>
    public class PaymentAllocationViewModel : LogTaskBaseViewModel<BrePaymentAllocationMetadata>
    {
        /// <summary>
        /// Fixed CRM classification codes copied into every ServiceRequest this view model creates;
        /// the category and source codes share the same value.
        /// </summary>
        private const string _crmCategory = "1016";
        private const string _crmSubcategory = "1054";
        private const string _crmSource = "1016";
        private const string _crmSubsource = "1008";

        /// <summary>
        /// Backing fields for the form inputs; each stays null until InitializeAsync replaces it
        /// with a property built from the metadata.
        /// </summary>
        private ValidatableBreProperty<BreStringFieldProperty, string> _invoiceNumber;
        private ValidatableBreProperty<BreCurrencyFieldProperty, decimal?> _amount;
        private ValidatableBreProperty<BreDateTimeFieldProperty, DateTime?> _paymentDate;
        private ValidatableBreProperty<BreStringFieldProperty, string> _paymentReference;
        private ValidatableBreProperty<BreStringFieldProperty, string> _withHoldingTax;
        private Location _selectedCentreLocation;

        public PaymentAllocationViewModel(
            INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService managerService,
            IToastMessageHelper toastMessageHelper,
            ITranslator translator,
            ITelemetryService telemetryService,
            IDialogService dialogService,
            IBreMetadataFactory breMetadataFactory,
            IFormatSourceFactory formatSourceFactory)
            : base(
                navigationService,
                navigationStore,
                managerService,
                toastMessageHelper,
                translator,
                telemetryService,
                dialogService,
                breMetadataFactory,
                formatSourceFactory)
        {
            // The confirmation text set below has no invoice number yet; InvoiceNumberChanged
            // later replaces it with a formatted version that includes the entered number.
            Title = Translator.Translate("PaymentAllocation");
            Category = CategoryType.Company;
            // Marks the file upload as mandatory for this form.
            _isFileUploadMandatory = true;
            // The null-conditional call makes this command do nothing if it runs before
            // InitializeAsync has created the invoice number property.
            UnfocusInvoiceNumberCommand = new Command(() => { InvoiceNumber?.Validate(); });
            _confirmationDialog.Description = Translator.Translate("PaymentAllocationConfirmationMessage");
        }

        /// <summary>
        ///     Gets the command to unfocus the InvoiceNumber control when the page first loads.
        /// </summary>
        public Command UnfocusInvoiceNumberCommand { get; private set; }

        /// <inheritdoc />
        public override TelemetryEventId FileUploadTelemetryId => TelemetryEventId.PaymentAllocationUploadFile;

        /// <inheritdoc />
        public override TelemetryEventId TelemetryEventId => TelemetryEventId.PaymentAllocationProofSent;

        /// <inheritdoc />
        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.PaymentAllocation;

        /// <inheritdoc />
        public override Location SelectedCentreLocation
        {
            get => _selectedCentreLocation;
            set
            {
                // The dependent notifications fire only when SetProperty reports a real change, so
                // assigning the same location again raises nothing.
                if (SetProperty(ref _selectedCentreLocation, value))
                {
                    // Currency, CurrencySymbol and FormatPrice are all computed from the location,
                    // so they have to be re-announced here; FormatPrice falls back to 2 when there
                    // is no location or it has no price format.
                    OnPropertyChanged(nameof(Currency));
                    OnPropertyChanged(nameof(CurrencySymbol));
                    OnPropertyChanged(nameof(FormatPrice));
                }
            }
        }

        /// <summary>
        ///     Gets the currency for the currency symbol and the amount field.
        /// </summary>
        public Currency Currency => SelectedCentreLocation?.Currency;

        /// <summary>
        ///     Gets currency symbol for the field.
        /// </summary>
        public string CurrencySymbol => Currency?.Symbol;

        /// <summary>
        ///     Gets the format the price should be displayed with.
        /// </summary>
        public int FormatPrice => SelectedCentreLocation?.PriceFormating ?? 2;

        /// <summary>
        ///     Gets or sets the invoice number for the proof of payment email.
        /// </summary>
        public ValidatableBreProperty<BreStringFieldProperty, string> InvoiceNumber
        {
            get => _invoiceNumber;
            set
            {
                // Replacing the whole property object, as InitializeAsync does, re-checks the
                // continue command here; edits to the value inside the object are caught by the
                // ValueChanged handlers attached in InitializeAsync instead.
                if (SetProperty(ref _invoiceNumber, value))
                {
                    ContinueCommand?.ChangeCanExecute();
                }
            }
        }

        /// <summary>
        ///     Gets or sets the withholding tax field.
        /// </summary>
        public ValidatableBreProperty<BreStringFieldProperty, string> WithHoldingTax
        {
            get => _withHoldingTax;
            set
            {
                // The withholding tax value is not sent as its own request field; it is written to
                // the description0 element of the CRM XML.
                if (SetProperty(ref _withHoldingTax, value))
                {
                    ContinueCommand?.ChangeCanExecute();
                }
            }
        }

        /// <summary>
        ///     Gets or sets the amount for the proof of payment email.
        /// </summary>
        public ValidatableBreProperty<BreCurrencyFieldProperty, decimal?> Amount
        {
            get => _amount;
            set
            {
                if (SetProperty(ref _amount, value))
                {
                    ContinueCommand?.ChangeCanExecute();
                }
            }
        }

        /// <summary>
        ///     Gets or sets the payment date for the proof of payment email.
        /// </summary>
        public ValidatableBreProperty<BreDateTimeFieldProperty, DateTime?> PaymentDate
        {
            get => _paymentDate;
            set
            {
                if (SetProperty(ref _paymentDate, value))
                {
                    ContinueCommand?.ChangeCanExecute();
                }
            }
        }

        /// <summary>
        ///     Gets or sets the payment reference for the proof of payment email.
        /// </summary>
        public ValidatableBreProperty<BreStringFieldProperty, string> PaymentReference
        {
            get => _paymentReference;
            set
            {
                if (SetProperty(ref _paymentReference, value))
                {
                    ContinueCommand?.ChangeCanExecute();
                }
            }
        }

        /// <inheritdoc />
        protected override bool CanExecuteContinue
        {
            get
            {
                // Every field must exist and pass PeekIsValid; a null field makes the comparison
                // with true fail, so the command stays disabled until InitializeAsync has run and
                // while the view model is busy. Description is not declared in this class but is
                // validated alongside this form's own inputs.
                return !IsBusy && InvoiceNumber?.PeekIsValid() == true && PaymentDate?.PeekIsValid() == true &&
                       Amount?.PeekIsValid() == true &&
                       PaymentReference?.PeekIsValid() == true && Description?.PeekIsValid() == true &&
                       WithHoldingTax?.PeekIsValid() == true;
            }
        }

        private string CrmXmlContent
        {
            get
            {
                // Builds a single invoice entry nested under root, accounts, saleDetails and
                // invoices. A null field value yields an empty element, because XElement ignores
                // null content. The booking date uses the same YearMonthDate pattern as CreateDate
                // in the request. Withholding tax and description sit directly under root.
                var xDoc = new XDocument(
                    new XElement("root",
                        new XElement("accounts",
                            new XElement("item",
                                new XElement("saleDetails",
                                    new XElement("item",
                                        new XElement("invoices",
                                            new XElement("item",
                                                new XElement("currency", SelectedCentreLocation?.Currency.Name),
                                                new XElement("invoiceNumber", InvoiceNumber?.Value),
                                                new XElement("invoiceBookingDate",
                                                    PaymentDate?.Value.Value.ToString(_dateTimeFormatSource.GetFormat(
                                                        "YearMonthDate"))),
                                                new XElement("paymentReference", PaymentReference?.Value),
                                                new XElement("amount", Amount?.Value))))
                                    ))),
                        new XElement("description0", WithHoldingTax?.Value),
                        new XElement("description", Description?.Value)));

                // DisableFormatting produces the whole document on one line without indentation,
                // and that string becomes ServiceRequest.XmlContent.
                return xDoc.ToString(SaveOptions.DisableFormatting);
            }
        }

        /// <inheritdoc />
        protected override async Task InitializeAsync(BrePaymentAllocationMetadata breMetadata)
        {
            // While busy, CanExecuteContinue returns false, so continue cannot run against fields
            // that are only partly built.
            await SetIsBusy(true).ConfigureAwait(false);

            // Each assignment goes through the property setter, which raises PropertyChanged and
            // re-checks the continue command; the payment date is the only field that receives the
            // date format source.
            Amount = breMetadata.Amount.ToValidatableProperty();
            Description = breMetadata.Description.ToValidatableProperty();
            PaymentDate = breMetadata.PaymentDate.ToValidatableProperty(_dateTimeFormatSource);
            PaymentReference = breMetadata.PaymentReference.ToValidatableProperty();
            InvoiceNumber = breMetadata.InvoiceNumber.ToValidatableProperty();
            WithHoldingTax = breMetadata.WithHoldingTax.ToValidatableProperty();

            // Handlers are attached after assignment, so every later edit re-checks
            // CanExecuteContinue; the invoice number uses a named handler because it also rewrites
            // the confirmation text.
            Amount.ValueChanged += (sender, e) => { ContinueCommand?.ChangeCanExecute(); };
            Description.ValueChanged += (sender, e) => { ContinueCommand?.ChangeCanExecute(); };
            PaymentDate.ValueChanged += (sender, e) => { ContinueCommand?.ChangeCanExecute(); };
            PaymentReference.ValueChanged += (sender, e) => { ContinueCommand?.ChangeCanExecute(); };
            WithHoldingTax.ValueChanged += (sender, e) => { ContinueCommand?.ChangeCanExecute(); };
            InvoiceNumber.ValueChanged += InvoiceNumberChanged;

            // Finds the first rule requiring the amount to be at least some threshold of 0.01 or
            // lower, such as amount >= 0 or >= 0.01, and gives it the AmountZeroMessage text. A
            // rule like >= 5 keeps its own message, and if nothing matches, all messages stay
            // unchanged.
            var amountValidation = Amount.Validations.FirstOrDefault(rule =>
                rule is CompareToValidationRule<decimal?> compareRule &&
                compareRule.Operation == Operation.MoreOrEqualThan &&
                compareRule.ValueToCompare <= 0.01m);

            if (amountValidation != null)
            {
                amountValidation.ValidationMessage = Translator.Translate("AmountZeroMessage");
            }

            await SetIsBusy(false).ConfigureAwait(false);
        }

        /// <inheritdoc />
        protected override async Task ExecuteSubmitCommandAsync()
        {
            try
            {
                // Whatever view model is on screen, if it implements ISetMeBusy, is marked busy
                // before the confirmation dialog closes; the finally block clears the busy state
                // on every path.
                var currentViewModel = NavigationService.CurrentViewModel as ISetMeBusy;

                if (currentViewModel != null)
                {
                    await currentViewModel.SetMeBusy(true).ConfigureAwait(false);
                }

                // The confirmation dialog is closed before the request is sent, so the success and
                // error outcomes appear in new message dialogs.
                await NavigationService.PopDialog().ConfigureAwait(false);

                // Location and account come from the shared Context and may be null. CreateDate is
                // the current local date in the YearMonthDate format, and XmlContent captures the
                // field values at this moment.
                var serviceRequest = new ServiceRequest
                {
                    Description = "Payment Allocation",
                    RequesterEmail = ManagerService.User?.Email,
                    LocationNumber = Context?.LocationNumber,
                    ServiceRequestTypeName = "Payment Allocation",
                    ServiceRequestSource = "CRM",
                    CreateDate = DateTime.Now.ToString(_dateTimeFormatSource.GetFormat("YearMonthDate")),
                    AccountId = Context?.SelectedAccount?.Id,
                    CategoryId = _crmCategory,
                    SubCategoryId = _crmSubcategory,
                    Source = _crmSource,
                    SubSource = _crmSubsource,
                    Type = "1",
                    XmlContent = CrmXmlContent
                };

                // The service request is always the first item; the uploaded file is added after
                // it only when one is attached, so the list holds one or two items.
                var requestData = new List<object>
                {
                    serviceRequest
                };

                if (_document?.FileValue?.Value?.SingleFile != null)
                {
                    requestData.Add(_document.FileValue.Value.SingleFile);
                }

                // Any exception thrown here or later in the try block skips the success path and
                // ends in the catch block.
                var result = await ManagerService.CreateCrmServiceRequest(requestData).ConfigureAwait(false);

                // A false result counts as a failure: it is logged as an error, an error dialog is
                // shown, and the method returns without navigating, so the form stays filled in.
                if (!result)
                {
                    Telemetry.TrackError(new Exception(AppResources.PaymentAllocationErrorMessage));

                    await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"),
                        Translator.Translate("PaymentAllocationErrorMessage"),
                        Translator.Translate("Ok")).ConfigureAwait(false);

                    // Returning here still runs the finally block, so the busy state is cleared.
                    return;
                }

                // Submission telemetry is recorded only after the request succeeds, with an extra
                // file event when a file was sent.
                TelemetryService.TrackActionEvent(
                    new LogTaskSubmitTicketTelemetryAction(serviceRequest.ServiceRequestTypeName, TelemetryEventId));

                if (_document?.FileValue?.Value?.SingleFile != null)
                {
                    TelemetryService.TrackActionEvent(
                        new LogTaskAddFileTelemetryAction(_document?.Description, TelemetryEventId));
                }

                await DialogService.DisplayMessage(Translator.Translate("Success"),
                    Translator.Translate("PaymentAllocationSuccessMessage"),
                    Translator.Translate("Ok")).ConfigureAwait(false);

                // On success the user is taken back to the category page instead of staying on the
                // completed form.
                await NavigationService.NavigateBackTo<CategoryViewModel>().ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                // Exceptions from building the XML, sending or navigating all end here with the
                // same message as a false result, so the dialog does not say which step failed.
                Telemetry.TrackError(exception);

                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"),
                    Translator.Translate("PaymentAllocationErrorMessage"),
                    Translator.Translate("Ok")).ConfigureAwait(false);
            }
            finally
            {
                // Runs on success, failure and exception alike, and clears the busy state on
                // whichever ISetMeBusy view model is current at this point.
                var currentViewModel = NavigationService.CurrentViewModel as ISetMeBusy;

                if (currentViewModel != null)
                {
                    await currentViewModel.SetMeBusy(false).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Runs on every invoice number edit. The translated confirmation message is used as a
        /// composite format string with the invoice number as its first argument, so the dialog
        /// shows the latest number. The continue command is then re-checked, as for the other
        /// fields.
        /// </summary>
        private void InvoiceNumberChanged(object sender, string e)
        {
            _confirmationDialog.Description = string.Format(Translator.Translate("PaymentAllocationConfirmationMessage"),
                InvoiceNumber?.Value);

            ContinueCommand?.ChangeCanExecute();
        }
    }
}
