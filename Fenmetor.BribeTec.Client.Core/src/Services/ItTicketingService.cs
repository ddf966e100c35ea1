/*
 * Drives a paged, multi-screen IT ticket form. GetWorkflows fetches the service-request catalogue
 * and filters it by tags for a category. SetWorkflowInfo loads one catalogue item into the shared
 * _serviceData and adds extra fields. GetNextFields and UpdateCurrentFieldsData then alternate,
 * handing out pages of fields and writing the entered values back. Both paging methods share
 * _index, the position of the next field not yet shown, and IsCompleted compares it with the field
 * count. GetWorkflows must run before SetWorkflowInfo, because the category it stores decides
 * which extra fields and company values are set.
 */
using Newtonsoft.Json;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Data.Validation;
using Fenmetor.BribeTec.Common.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.Services
{
    public class ItTicketingService : IItTicketingService
    {
        /// <summary>
        /// Maximum sum of FieldWeight values on one page returned by GetNextFields.
        /// </summary>
        private const int Pageheight = 4;
        private const string CCFieldLabel = "CC";
        private const string OnBehalfOfFieldLabel = "On behalf of/from";

        private readonly IApiService _managerService;
        private readonly ITranslator _translator;
        private ItTicketingServiceData _serviceData;
        private WorkflowCategory _workflowCategory;
        private UiFieldMetadata _ccField;
        private UiFieldMetadata _onBehalfOfField;
        /// <summary>
        /// Set once the CC field has been filled automatically from the on-behalf-of field, so it
        /// is not filled again; reset each time a workflow is loaded.
        /// </summary>
        private bool _isCCFieldOpenForChange;
        private static Dictionary<WorkflowCategory, string> categoryMapping = new Dictionary<WorkflowCategory, string>()
        {
            {WorkflowCategory.CustomerIncidents, "Customer Incidents" },
            {WorkflowCategory.CustomerServiceRequests, "Customer Service Requests" },
            {WorkflowCategory.CentreIncidents, "Centre Incidents" },
            {WorkflowCategory.CentreServiceRequests, "Centre Service Requests" },
            {WorkflowCategory.MyIncidents, "My Incidents" },
            {WorkflowCategory.MyServices, "My Service Requests" },
        };
        /// <summary>
        /// Index into _serviceData.Fields of the first field not yet handed out; SetWorkflowInfo
        /// resets it to 0.
        /// </summary>
        private int _index = 0;

        public ItTicketingService(IApiService managerService, ITranslator translator)
        {
            _managerService = managerService;
            _translator = translator;
            // These defaults are static, so each new instance replaces the messages used by every
            // rule of these types.
            RequiredFileValidationRule<FileValue>.DefaultMessage = _translator.Translate("FileRequiredMessage");
            RequiredValidationRule<string>.DefaultMessage = _translator.Translate("RequiredFieldMessage");
            EmailValidationRule<string>.DefaultMessage = _translator.Translate("InvalidEmailMessage");
        }

        public Task<bool> FinishSubmission()
        {
            throw new NotSupportedException();
        }

        public WorkflowViewData GetNextFields()
        {
            WorkflowViewData wData = new WorkflowViewData
            {
                StartingIndex = _index                
            };
            List<UiFieldMetadata> fields = new List<UiFieldMetadata>();
            var pageheight = 0;
            // The loop is skipped when no data is loaded or every field was already handed out,
            // which gives an empty page.
            if ((_serviceData != null) && (_serviceData.Fields != null) && _index <= _serviceData.Fields.Count - 1)
                while (pageheight <= Pageheight && _index < _serviceData.Fields.Count)
                {
                    UiFieldMetadata field = _serviceData.Fields.ElementAt(_index);
                    // Example: weights 1, 2, 2 from _index 0 sum to 1, then 3, then 5; the third
                    // exceeds 4, so fields 0 and 1 are returned and _index stops at 2. The field
                    // that broke the limit stays unconsumed and starts the next page.
                    pageheight += field.FieldWeight;
                    if (pageheight > Pageheight) break;
                    fields.Add(field);
                    _index++;
                }

            // On an empty page this is one less than StartingIndex, for example 0 and -1.
            wData.EndingIndex = _index - 1;
            wData.FieldsMetadata = fields;
            return wData;
        }

        public ItTicketingServiceData GetPopulatedData()
        {
            return _serviceData;
        }

        public async Task<IEnumerable<ItTicketingServiceData>> GetWorkflows(WorkflowCategory category)
        {
            _workflowCategory = category;
            IEnumerable<ServiceRequest> serviceRequestCatalogues = await _managerService.SearchServiceRequestsCatalogue(null, null).ConfigureAwait(false);
            // A null result does not return here, because null?.Any() is null rather than false;
            // it falls through to GetItTicketingServiceData, which treats null as empty.
            if (serviceRequestCatalogues?.Any() == false)
            {
                return new List<ItTicketingServiceData>();
            }
            return GetItTicketingServiceData(serviceRequestCatalogues, category);
        }

        public async Task SetWorkflowInfo(string serviceRequestTypeId, string serviceRequestTypeName, Account company)
        {
            // Restart paging at the first field of the new workflow.
            _index = 0;
            ServiceRequest serviceRequestCatalogue = await _managerService.GetServiceRequestsCatalogueItem(serviceRequestTypeId).ConfigureAwait(false);
            // If the catalogue item comes back null, the previously loaded _serviceData stays in
            // place.
            InitializeServiceData(serviceRequestCatalogue);
            // Only the customer categories get company values, and the category is the one stored
            // by the last GetWorkflows call.
            if (_workflowCategory == WorkflowCategory.CustomerIncidents || _workflowCategory == WorkflowCategory.CustomerServiceRequests)
            {
                SetCompanyIdField(company?.ExternalReferences?.FirstOrDefault(x => x.SystemName.Equals("Titan/Company/CompanyID"))?.Identifier);
                SetCompanyNameField(company?.Name);
            }
        }

        public Task SetWorkflowInfo(string serviceRequestTypeId, string serviceRequestTypeName) => SetWorkflowInfo(serviceRequestTypeId, serviceRequestTypeName, null);

        public bool IsCompleted()
        {
            // False when no data is loaded, since an int never equals a null count.
            return _index == _serviceData?.Fields?.Count;
        }

        public void UpdateCurrentFieldsData(ObservableCollection<UiFieldMetadata> screenFields, int start, int end)
        {
            if ((_serviceData?.Fields == null) || !_serviceData.Fields.Any()) return;

            // screenFields holds only the page on screen, so j counts from 0 while i walks the
            // matching positions start..end in _serviceData.Fields.
            int j = 0;
            for (int i = start; i <= end; i++)
            {
                var field = screenFields[j];
                var fieldValue = field?.GetValue();
                if (!string.IsNullOrEmpty(fieldValue))
                {
                    // The added email fields are recognised by their label. A CC value is appended
                    // to CopyEmails, and an on-behalf-of value replaces the requester email set in
                    // InitializeServiceData.
                    if (field.Description == CCFieldLabel)
                    {
                        _serviceData.CopyEmails.Add(fieldValue);
                    }
                    else if (field.Description == OnBehalfOfFieldLabel)
                    {
                        _serviceData.RequesterEmail = fieldValue;
                    }
                }
                _serviceData.Fields.ElementAt(i).Value = field?.Value;
                j++;
            }
            // A later GetNextFields call continues after the last field updated here.
            _index = end + 1;
        }

        private static IEnumerable<ItTicketingServiceData> GetItTicketingServiceData(
            IEnumerable<ServiceRequest> serviceRequestCatalogues,
            WorkflowCategory workflowCategory)
        {
            // This is a lazy iterator, so none of it runs until the result is enumerated.
            var categoryTags = GetWorkflowCategoryTags(workflowCategory)?.Select(x => x?.ToLowerInvariant());
            var wfsBasedOnTags = serviceRequestCatalogues;
            // A category with no tags skips the filter, so every catalogue entry is returned.
            if (categoryTags != null && categoryTags.Any())
            {
                // An entry is kept only if every category tag appears among its DefaultTags,
                // ignoring case; for example, CentreIncidents needs both "centre" and "problem".
                wfsBasedOnTags = serviceRequestCatalogues?.Where(
                    sr => categoryTags.All(tag => sr.DefaultTags.Select(stag => stag.ToLowerInvariant()).Contains(tag)));
            }
            foreach (ServiceRequest serviceRequestCatalogue in wfsBasedOnTags ?? Enumerable.Empty<ServiceRequest>())
            {
                yield return ItTicketingServiceData.FromDto(serviceRequestCatalogue);
            }
        }

        private static IEnumerable<string> GetWorkflowCategoryTags(WorkflowCategory category)
        {
            switch (category)
            {
                case WorkflowCategory.CentreIncidents:
                    return new[] { "centre", "problem" };
                case WorkflowCategory.CentreServiceRequests:
                    return new[] { "centre", "request" };
                case WorkflowCategory.CustomerIncidents:
                    return new[] { "customer", "problem" };
                case WorkflowCategory.CustomerServiceRequests:
                    return new[] { "customer", "request" };
                case WorkflowCategory.MyIncidents:
                    return new[] { "personal", "problem" };
                case WorkflowCategory.MyServices:
                    return new[] { "personal", "request" };
                default:
                    return Array.Empty<string>();
            }
        }

        private void InitializeServiceData(ServiceRequest serviceRequestCatalogue)
        {
            if (serviceRequestCatalogue == null)
            {
                return;
            }

            _serviceData = ItTicketingServiceData.FromDto(serviceRequestCatalogue);
            if (_serviceData == null)
            {
                return;
            }

            // When the catalogue defines no file upload field, one is added with a translated
            // label.
            if (_serviceData.Fields != null && !_serviceData.Fields.Any(x => x.FieldType == UIFieldTypes.FileUpload))
            {
                _serviceData.Fields.Add(new FileFieldMetaData(true)
                {
                    Description = _translator.Translate("AddFile")
                });
            }

            // The current user is the default requester until an on-behalf-of value replaces it.
            _serviceData.RequesterEmail = _managerService.User?.Email;
            _isCCFieldOpenForChange = false;
            AddCustomFields();            
        }

        private void AddCustomFields()
        {
            if (_serviceData.Fields?.Any() == true)
            {
                // CC is inserted at position 0. For the personal categories the on-behalf-of field
                // is then inserted ahead of it, so the order becomes on-behalf-of, CC, then the
                // catalogue fields.
                _ccField = new EmailFieldMetadata(CCFieldLabel)
                {
                    UnfocusedCommand = null
                };
                _serviceData.Fields.Insert(0, _ccField);
                if (_workflowCategory == WorkflowCategory.MyIncidents
                    || _workflowCategory == WorkflowCategory.MyServices)
                {
                    _onBehalfOfField = new EmailFieldMetadata(OnBehalfOfFieldLabel)
                    {
                        UnfocusedCommand = new Command(() => ExecuteUnfocusedCommand())
                    };
                    _serviceData.Fields.Insert(0, _onBehalfOfField);
                }
            }
        }

        private void SetCompanyNameField(string name)
        {
            var companyNameField = _serviceData?.Fields?.FirstOrDefault(
                    x => x.Description == "Company Affected" || x.Description == "Company Name");
            if (companyNameField != null)
            {
                // Takes the first field described as "Company Affected" or "Company Name", sets it
                // to the given name (null when no company was passed) and makes it read-only.
                companyNameField.Value.Value = name;
                companyNameField.IsEditable = false;
            }
        }

        private void SetCompanyIdField(string id)
        {
            var companyNameField = _serviceData?.Fields?.FirstOrDefault(
                    x => x.Description == "Titan Company ID");
            if (companyNameField != null)
            {
                // Sets the company id taken from the company's external reference and locks the
                // field against editing.
                companyNameField.Value.Value = id;
                companyNameField.IsEditable = false;
            }
        }


        private void ExecuteUnfocusedCommand()
        {
            var ccValue = _ccField.GetValue();
            var onBehalfOfValue = _onBehalfOfField.GetValue();

            // Copies the user's own email into an empty CC field only once, and only after a valid
            // on-behalf-of email different from the user's (ignoring case) has been entered. The
            // flag stops CC being refilled after the user clears it.
            if (string.IsNullOrWhiteSpace(ccValue) &&
                !_isCCFieldOpenForChange &&
                !string.IsNullOrWhiteSpace(onBehalfOfValue) &&
                (_onBehalfOfField.Value?.IsValid) == true &&
                !onBehalfOfValue.Equals(_managerService.User?.Email, StringComparison.OrdinalIgnoreCase))
            {
                _ccField.Value.Value = _managerService.User?.Email;
                _isCCFieldOpenForChange = true;
            }
        }
    }
}
