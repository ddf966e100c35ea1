/*
 * Converts an ExitFee back into an ExitFeeDto, copying the same fields that ExitFee.FromDto reads.
 * Currency, NumberOfDigits and IncludeExitFee are not carried over, and null input gives null.
 */
using Fenmetor.BribeTec.Common.Data.Service;

namespace Fenmetor.BribeTec.Common.Data.Billing
{
    public static class ExitFeeExtensions
    {
        public static ExitFeeDto ToDto(this ExitFee exitFeeRequest)
        {
            return exitFeeRequest == null
            ? null
            : new ExitFeeDto
            {
                Name = exitFeeRequest.Name,
                Description = exitFeeRequest.Description,
                Value = exitFeeRequest.Value,
                CustomerCanWaive = exitFeeRequest.CustomerCanWaive,
                OriginalValue = exitFeeRequest.OriginalValue,
                ServiceId = exitFeeRequest.ServiceId,
                CanWaive = exitFeeRequest.CanWaive,
                AutoWaived = exitFeeRequest.AutoWaived,
                ApplicableDate = exitFeeRequest.ApplicableDate
            };
        }
    }
}
