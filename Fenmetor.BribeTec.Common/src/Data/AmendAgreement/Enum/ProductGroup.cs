/*
 * Groups products. None (0) is the default value and Office is 1.
 */
namespace Fenmetor.BribeTec.Common.Data.AmendAgreement.Enum
{
    public enum ProductGroup
    {
        None=0,
        Office
    }
}
