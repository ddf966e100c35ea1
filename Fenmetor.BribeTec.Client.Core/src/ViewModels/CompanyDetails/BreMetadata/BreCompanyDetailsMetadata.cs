/*
 * Exposes a company-details form template from the business rule engine as one typed field
 * property per form field. Init first hands the template to the base class and then builds each
 * property from the template entry found under a fixed key. All properties but one wrap string
 * fields; NotVatRegistered wraps a boolean field. A null template leaves every property unset.
 */
using Fenmetor.BribeTec.Common.BusinessRuleEngine;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.CompanyDetails.BreMetadata
{
    public class BreCompanyDetailsMetadata : BreMetadataBase
    {
        /// <summary>
        /// The constructor adds nothing of its own and passes the template straight to the base
        /// class.
        /// </summary>
        public BreCompanyDetailsMetadata(BreTemplateDto dto) : base(dto)
        {
        }

        public BreStringFieldProperty CompanyName { get; set; }

        public BreStringFieldProperty HomeCenter { get; set; }

        public BreStringFieldProperty Brand { get; set; }

        public BreStringFieldProperty CorporateVenture { get; set; }

        public BreStringFieldProperty Country { get; set; }

        public BreStringFieldProperty CustomerType { get; set; }

        public BreStringFieldProperty PricePlan { get; set; }

        public BreStringFieldProperty VatNumber { get; set; }

        public BreBoolFieldProperty NotVatRegistered { get; set; }

        public BreStringFieldProperty ElectronicInvoicingDetails { get; set; }

        public BreStringFieldProperty FiscalCode { get; set; }

        public BreStringFieldProperty PecEmail { get; set; }

        public BreStringFieldProperty SdiCode { get; set; }

        public BreStringFieldProperty Email { get; set; }

        public BreStringFieldProperty DialCode { get; set; }

        public BreStringFieldProperty PhoneNumber { get; set; }

        public BreStringFieldProperty Address1 { get; set; }

        public BreStringFieldProperty Address2 { get; set; }

        public BreStringFieldProperty Address3 { get; set; }

        public BreStringFieldProperty City { get; set; }

        public BreStringFieldProperty CountyStateProvince { get; set; }

        public BreStringFieldProperty ZipCode { get; set; }

        /// <summary>
        /// A null template returns before base.Init runs, so neither the base state nor any
        /// property below is built and every property stays null.
        /// </summary>
        protected override void Init(BreTemplateDto dto)
        {
            if (dto == null)
            {
                return;
            }

            base.Init(dto);

            // Each property wraps whatever TryGetProperty returns for its key, so the key strings
            // must match the template's keys exactly, whatever the property is called.
            CompanyName = new BreStringFieldProperty(dto.TryGetProperty("CompanyName"));
            HomeCenter = new BreStringFieldProperty(dto.TryGetProperty("HomeCenter"));
            Brand = new BreStringFieldProperty(dto.TryGetProperty("Brand"));
            CorporateVenture = new BreStringFieldProperty(dto.TryGetProperty("CorporateVenture"));
            Country = new BreStringFieldProperty(dto.TryGetProperty("Country"));
            CustomerType = new BreStringFieldProperty(dto.TryGetProperty("CustomerType"));
            PricePlan = new BreStringFieldProperty(dto.TryGetProperty("PricePlan"));
            VatNumber = new BreStringFieldProperty(dto.TryGetProperty("VatNumber"));
            // The key here differs from the property name and must stay as written, as must
            // "PECEmail" and "SDICode" below, whose casing differs from PecEmail and SdiCode.
            NotVatRegistered = new BreBoolFieldProperty(dto.TryGetProperty("NotVatRegistred"));
            ElectronicInvoicingDetails = new BreStringFieldProperty(dto.TryGetProperty("ElectronicInvoicingDetails"));
            FiscalCode = new BreStringFieldProperty(dto.TryGetProperty("FiscalCode"));
            PecEmail = new BreStringFieldProperty(dto.TryGetProperty("PECEmail"));
            SdiCode = new BreStringFieldProperty(dto.TryGetProperty("SDICode"));
            Email = new BreStringFieldProperty(dto.TryGetProperty("Email"));
            DialCode = new BreStringFieldProperty(dto.TryGetProperty("DialCode"));
            PhoneNumber = new BreStringFieldProperty(dto.TryGetProperty("PhoneNumber"));
            Address1 = new BreStringFieldProperty(dto.TryGetProperty("Address1"));
            Address2 = new BreStringFieldProperty(dto.TryGetProperty("Address2"));
            Address3 = new BreStringFieldProperty(dto.TryGetProperty("Address3"));
            City = new BreStringFieldProperty(dto.TryGetProperty("City"));
            CountyStateProvince = new BreStringFieldProperty(dto.TryGetProperty("CountyStateProvince"));
            // ZipCode is read from the "PostCode" key, not from a key named after the property.
            ZipCode = new BreStringFieldProperty(dto.TryGetProperty("PostCode"));
        }
    }
}
