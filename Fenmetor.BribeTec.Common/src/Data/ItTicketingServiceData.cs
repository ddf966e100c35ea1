/*
 * Selectable model of one IT ticketing service request type, built from a ServiceRequest DTO.
 * FromDto copies the catalogue's descriptive fields and converts its external references into UI
 * field metadata. IsSelected raises change notifications through ObservableObject so a bound list
 * can show the selection. CopyEmails, Location and RequesterEmail are not filled by FromDto and
 * must be set elsewhere.
 */
namespace Fenmetor.BribeTec.Common.Data
{
    using System.Collections.Generic;
    using System.Linq;
    using Fenmetor.BribeTec.Common.Data.Service;

    public class ItTicketingServiceData : ObservableObject
    {
        private bool _isSelected;

        /// <summary>
        /// CopyEmails starts as an empty list so callers can add to it without a null check.
        /// </summary>
        public ItTicketingServiceData()
        {
            CopyEmails = new List<string>();
        }

        public List<string> CopyEmails { get; set; }

        public string Description { get; set; }

        public List<UiFieldMetadata> Fields { get; set; }

        public string LocationNumber { get; set; }

        public string Location { get; set; }

        public string RequesterEmail { get; set; }

        public IEnumerable<string> DefaultTags { get; set; }

        public string ServiceRequestTypeId { get; set; }

        public string ServiceRequestTypeName { get; set; }

        public string ServiceRequestSource { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }  // Updates and notifies
        }

        /// <summary>
        /// Always returns a new instance, even for a null DTO; when the DTO or its
        /// ExternalReferences is null, every copied property including Fields stays null.
        /// </summary>
        public static ItTicketingServiceData FromDto(ServiceRequest serviceRequestCatalogue)
        {
            var itTicketingServiceRequest = new ItTicketingServiceData();
            
            if (serviceRequestCatalogue?.ExternalReferences != null)
            {
                itTicketingServiceRequest.Description = serviceRequestCatalogue.Description;
                itTicketingServiceRequest.LocationNumber = serviceRequestCatalogue.LocationNumber;
                itTicketingServiceRequest.ServiceRequestTypeId = serviceRequestCatalogue.ServiceRequestTypeId;
                itTicketingServiceRequest.ServiceRequestTypeName = serviceRequestCatalogue.ServiceRequestTypeName;
                itTicketingServiceRequest.ServiceRequestSource = serviceRequestCatalogue.ServiceRequestSource;
                itTicketingServiceRequest.DefaultTags = serviceRequestCatalogue.DefaultTags;
                // References that UiFieldMetadata.FromDto maps to null are dropped, so Fields can
                // hold fewer entries than ExternalReferences.
                itTicketingServiceRequest.Fields = serviceRequestCatalogue.ExternalReferences
                    .Select(UiFieldMetadata.FromDto).Where(item => item != null).ToList();
            }

            return itTicketingServiceRequest;
        }
    }
}
