/*
 * Keeps one in-progress absence request in memory, along with the selected and default entitlement
 * summaries.
 */
using System.Collections.ObjectModel;
using Fenmetor.BribeTec.Common.Data;

namespace Fenmetor.BribeTec.Client.Core.Services
{
    /// <inheritdoc />
    public class TimeOffService : Fenmetor.BribeTec.Common.Services.ITimeOffService
    {
        private AbsenceRequest _absenceRequest;

        /// <inheritdoc />
        public EmployeeTimeOffSummary SelectedAbsenceEntitlement { get; set; }

        /// <inheritdoc />
        public EmployeeTimeOffSummary DefaultAbsenceEntitlement { get; set; }

        /// <inheritdoc />
        public AbsenceRequest CreateNewAbsenceRequest()
        {
            // Each call discards the previous request and starts a new one with an empty day list;
            // GetAbsenceRequest returns null until this has run once.
            _absenceRequest = new AbsenceRequest
            {
                Days = new ObservableCollection<AbsenceRequestDay>()
            };

            return _absenceRequest;
        }

        /// <inheritdoc />
        public AbsenceRequest GetAbsenceRequest()
        {
            return _absenceRequest;
        }
    }
}
