/*
 * Builds the business-rule-engine view of a contact's add-or-edit form from a template DTO, with
 * one wrapper property per form field. Init looks up each field's entry in the template by key and
 * wraps it in a bool or string property type. Most keys come from nameof on the property itself,
 * so renaming a property also changes the template key it reads. Two properties use literal keys
 * that differ from their names.
 */
using Fenmetor.BribeTec.Common.BusinessRuleEngine;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AddOrEditContact.BreMetadata
{
    /// <summary>
    /// The properties under Visible are assigned only in Init below. Until Init runs with a
    /// non-null template, they keep their default null values.
    /// </summary>
    public class BreContactBaseMetadata : BreMetadataBase
    {
        #region Visible

        public BreBoolFieldProperty IsContactActive { get; set; }

        public BreStringFieldProperty CompanyName { get; set; }

        public BreStringFieldProperty FirstName { get; set; }

        public BreStringFieldProperty Salutation { get; set; }

        public BreStringFieldProperty LastName { get; set; }

        public BreStringFieldProperty Email { get; set; }

        public BreStringFieldProperty DialCodePrimary { get; set; }

        public BreStringFieldProperty DialCodeSecondary { get; set; }

        public BreStringFieldProperty PrimaryNumber { get; set; }

        public BreStringFieldProperty SecondaryNumber { get; set; }

        public BreStringFieldProperty Address1 { get; set; }

        public BreStringFieldProperty Address2 { get; set; }

        public BreStringFieldProperty Address3 { get; set; }

        public BreStringFieldProperty City { get; set; }

        public BreStringFieldProperty CountyStateProvince { get; set; }

        public BreStringFieldProperty CountryRegion { get; set; }

        public BreStringFieldProperty ZipPostCode { get; set; }

        public BreStringFieldProperty PreferredLanguage { get; set; }

        public BreBoolFieldProperty PrimaryContact { get; set; }

        public BreBoolFieldProperty InvoiceContactPrimary { get; set; }

        public BreBoolFieldProperty InvoiceContactSecondary { get; set; }

        public BreBoolFieldProperty CcOnInvoices { get; set; }

        public BreBoolFieldProperty AccountsPayableContact { get; set; }

        public BreBoolFieldProperty SecondaryContact { get; set; }

        public BreBoolFieldProperty ResidesInCentre { get; set; }

        public BreBoolFieldProperty CanChargeToCompanyAccount { get; set; }

        public BreBoolFieldProperty InvoicesIssued { get; set; }

        public BreStringFieldProperty JobRole { get; set; }

        public BreBoolProperty HasLogin { get; set; }

        public BreBoolProperty IsLinkedToMultipleAccounts { get; set; }

        #endregion

        /// <summary>
        /// The template is passed straight to the base constructor. This class adds no construction
        /// work of its own.
        /// </summary>
        public BreContactBaseMetadata(BreTemplateDto dto)
            : base(dto)
        {
        }

        /// <summary>
        /// Maps the template onto this class's properties. The base part runs first, so its state
        /// is in place before the contact fields are built.
        /// </summary>
        protected override void Init(BreTemplateDto dto)
        {
            // With no template there is nothing to look up. Returning here also skips base.Init,
            // so neither the base state nor any property below is assigned.
            if (dto == null)
                return;

            base.Init(dto);

            #region Visible

            // The key is the literal ContactActive, not the property name. Renaming
            // IsContactActive therefore leaves this lookup unchanged, unlike the nameof keys that
            // follow.
            IsContactActive = new BreBoolFieldProperty(dto.TryGetProperty("ContactActive"));
            CompanyName = new BreStringFieldProperty(dto.TryGetProperty(nameof(CompanyName)));
            Salutation = new BreStringFieldProperty(dto.TryGetProperty(nameof(Salutation)));
            FirstName = new BreStringFieldProperty(dto.TryGetProperty(nameof(FirstName)));
            LastName = new BreStringFieldProperty(dto.TryGetProperty(nameof(LastName)));
            Email = new BreStringFieldProperty(dto.TryGetProperty(nameof(Email)));
            DialCodePrimary = new BreStringFieldProperty(dto.TryGetProperty(nameof(DialCodePrimary)));
            DialCodeSecondary = new BreStringFieldProperty(dto.TryGetProperty(nameof(DialCodeSecondary)));
            PrimaryNumber = new BreStringFieldProperty(dto.TryGetProperty(nameof(PrimaryNumber)));
            SecondaryNumber = new BreStringFieldProperty(dto.TryGetProperty(nameof(SecondaryNumber)));
            // JobRole is assigned in a different order from its declaration. Each line reads only
            // the template for its own key, so the sequence of these assignments does not link one
            // field to another.
            JobRole = new BreStringFieldProperty(dto.TryGetProperty(nameof(JobRole)));
            Address1 = new BreStringFieldProperty(dto.TryGetProperty(nameof(Address1)));
            Address2 = new BreStringFieldProperty(dto.TryGetProperty(nameof(Address2)));
            Address3 = new BreStringFieldProperty(dto.TryGetProperty(nameof(Address3)));
            City = new BreStringFieldProperty(dto.TryGetProperty(nameof(City)));
            CountyStateProvince = new BreStringFieldProperty(dto.TryGetProperty(nameof(CountyStateProvince)));
            CountryRegion = new BreStringFieldProperty(dto.TryGetProperty(nameof(CountryRegion)));
            ZipPostCode = new BreStringFieldProperty(dto.TryGetProperty(nameof(ZipPostCode)));
            PreferredLanguage = new BreStringFieldProperty(dto.TryGetProperty(nameof(PreferredLanguage)));
            PrimaryContact = new BreBoolFieldProperty(dto.TryGetProperty(nameof(PrimaryContact)));
            InvoiceContactPrimary = new BreBoolFieldProperty(dto.TryGetProperty(nameof(InvoiceContactPrimary)));
            InvoiceContactSecondary = new BreBoolFieldProperty(dto.TryGetProperty(nameof(InvoiceContactSecondary)));
            // Like IsContactActive, this key differs from the property name: CcOnInvoices reads
            // the template entry CcOnInvoiceEmails. Changing either name alone breaks the match.
            CcOnInvoices = new BreBoolFieldProperty(dto.TryGetProperty("CcOnInvoiceEmails"));
            AccountsPayableContact = new BreBoolFieldProperty(dto.TryGetProperty(nameof(AccountsPayableContact)));
            SecondaryContact = new BreBoolFieldProperty(dto.TryGetProperty(nameof(SecondaryContact)));
            ResidesInCentre = new BreBoolFieldProperty(dto.TryGetProperty(nameof(ResidesInCentre)));
            CanChargeToCompanyAccount = new BreBoolFieldProperty(dto.TryGetProperty(nameof(CanChargeToCompanyAccount)));
            InvoicesIssued = new BreBoolFieldProperty(dto.TryGetProperty(nameof(InvoicesIssued)));
            // These two are wrapped in BreBoolProperty instead of the BreBoolFieldProperty used
            // for the other bool entries. Code reading them gets that type's members, not the
            // field wrapper's.
            IsLinkedToMultipleAccounts = new BreBoolProperty(dto.TryGetProperty(nameof(IsLinkedToMultipleAccounts)));
            HasLogin = new BreBoolProperty(dto.TryGetProperty(nameof(HasLogin)));

            #endregion
        }
    }
}
