/*
 * Lists the states of an agreement. None is 0 and is what an unset field holds, and Draft through
 * SentToInternalUser take 1 to 10 in the order they are declared.
 */
namespace Fenmetor.BribeTec.Common.Data.AmendAgreement.Enum
{
    public enum AgreementStatus
    {
        None=0,
        Draft,
        SendExternal,
        SendInternal,
        Sent,
        Resend,
        Signed,
        Print,
        Email,
        Created,
        SentToInternalUser
    }
}
