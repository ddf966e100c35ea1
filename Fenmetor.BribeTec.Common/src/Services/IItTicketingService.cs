/*
 * Runs a field-by-field IT ticketing workflow. It lists workflows for a category and selects one
 * by service request type id and name, with an optional company Account. It then hands out the
 * next fields, takes back edited ranges of screen fields, reports whether the workflow is
 * complete, returns the populated data and finishes the submission.
 */
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Common.Services
{
    /// <summary>
    /// Provides a way for working with IT Ticketing Logic
    /// </summary>
    public interface IItTicketingService
    {
        Task<bool> FinishSubmission();

        WorkflowViewData GetNextFields();

        bool IsCompleted();

        Task<IEnumerable<ItTicketingServiceData>> GetWorkflows(WorkflowCategory category);

        Task SetWorkflowInfo(string serviceRequestTypeId, string serviceRequestTypeName, Account company);

        Task SetWorkflowInfo(string serviceRequestTypeId, string serviceRequestTypeName);

        void UpdateCurrentFieldsData(ObservableCollection<UiFieldMetadata> screenFields, int start, int end);

        ItTicketingServiceData GetPopulatedData();
    }
}
