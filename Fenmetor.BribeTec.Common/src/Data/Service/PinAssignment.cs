/*
 * Slim PIN assignment model built by FromDto from a PinAssignmentDto.
 */
namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class PinAssignment
    {
        public string WorldKeyPin { get; set; }
        public string FinancialAccountId { get; set; }
        public string ContactAllocationId { get; set; }

        public static PinAssignment FromDto(PinAssignmentDto pinAssignmentDto)
        {
            // A null DTO yields null rather than an empty model, so callers must check the result.
            if (pinAssignmentDto == null) return null;

            // Only the PIN and the two identifiers are copied. The DTO's create date, deletion
            // flag, email and location number are dropped.
            return new PinAssignment
            {
                FinancialAccountId = pinAssignmentDto.FinancialAccountId,
                ContactAllocationId = pinAssignmentDto.ContactAllocationId,
                WorldKeyPin = pinAssignmentDto.WorldKeyPin
            };
        }
    }
}
