/*
 * Says whether an order is processed automatically or by hand. None (0) is the default when
 * neither is set.
 */
namespace Fenmetor.BribeTec.Common.Data.AmendAgreement.Enum
{
    public enum OrderProcessType
    {
        None=0,
        Automatic,
        Manual
    }
}
