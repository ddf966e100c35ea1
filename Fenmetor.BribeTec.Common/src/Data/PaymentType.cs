/*
 * Payment methods numbered 1 to 4; 0 matches no member.
 */
namespace Fenmetor.BribeTec.Common.Data
{
    public enum PaymentType
    {
        OnAccount = 1,
        PaymentCard = 2,
        MembershipCard = 3,
        Other = 4
    }
}
