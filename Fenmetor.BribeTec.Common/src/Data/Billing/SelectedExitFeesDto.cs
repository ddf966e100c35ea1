/*
 * Wraps the chosen exit fees as one sequence under SelectedExitFees.
 */
namespace Fenmetor.BribeTec.Common.Data.Billing
{
    using System.Collections.Generic;

    using Fenmetor.BribeTec.Common.Data.Service;

    public class SelectedExitFeesDto
    {
        public IEnumerable<ExitFeeDto> SelectedExitFees { get; set; }
    }
}
