/*
 * Groups an absence request set, type, reason and entitlement type as strings, with the reason
 * marked by a Reference attribute naming itself and AbsenceRequestValue.
 */
namespace Fenmetor.BribeTec.Common.Data
{
    public class AbsenceTypeSet
    {
        public string AbsenceRequestSet { get; set; }

        public string AbsenceRequestType { get; set; }

        [Reference("AbsenceRequestReason", "AbsenceRequestValue")]
        public string AbsenceRequestReason { get; set; }

        public string AbsenceEntitlementType { get; set; }

        public PublicKeyValuePair AbsenceRequestValue { get; set; }
    }
}
