using Fenmetor.BribeTec.Common.Data;

namespace Fenmetor.BribeTec.Common.Services
{
    /// <summary>
    /// Holds time-off state that stays between screens during an absence request.
    /// </summary>
    public interface ITimeOffService
    {
        /// <summary>
        /// The entitlement chosen by the user; DefaultAbsenceEntitlement is kept separately.
        /// </summary>
        EmployeeTimeOffSummary SelectedAbsenceEntitlement { get; set; }

        /// <summary>
        /// Creates new <see cref="AbsenceRequest"/>.
        /// </summary>
        /// <returns>Returns empty <see cref="AbsenceRequest"/> object.</returns>
        AbsenceRequest CreateNewAbsenceRequest();

        /// <summary>
        /// Returns existing <see cref="AbsenceRequest"/> object.
        /// </summary>
        /// <returns>Returns <see cref="AbsenceRequest"/> object.</returns>
        AbsenceRequest GetAbsenceRequest();

        /// <summary>
        /// The entitlement to use when none has been selected.
        /// </summary>
        EmployeeTimeOffSummary DefaultAbsenceEntitlement { get; set; }        
    }
}
