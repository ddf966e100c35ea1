namespace Fenmetor.BribeTec.Common.Data.AmendAgreement.Enum
{
    public enum OrderStatus
    {
        /// <summary>
        /// Values follow declaration order from zero, so inserting a member shifts the meaning of
        /// stored numbers.
        /// </summary>
        None=0, // customized by mobile do not depend this order
        InProgress,
        Expired,
        Signed
    }
}
