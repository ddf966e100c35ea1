using System;
using Fenmetor.BribeTec.Common.Data.AmendAgreement;
using Fenmetor.BribeTec.Common.Data.Billing;
using Fenmetor.BribeTec.Common.Data.Service.Billing;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.RequestToEarlyTerminate
{
    /// <summary>
    /// State carried through the early termination flow ("actionContext"): the agreement and
    /// termination date chosen first, then the reason and the prepared termination from the
    /// reason step, for the summary step to confirm.
    /// </summary>
    public class TerminationContext
    {
        public Agreement SelectedAgreement { get; set; }

        public DateTime TerminationDate { get; set; }

        public TerminationReason Reason { get; set; }

        public BookingTermination Termination { get; set; }
    }
}
