/*
 * Internal or external navigation, with the implicit values 0 and 1.
 */
namespace Fenmetor.BribeTec.Common.Data
{
    public enum NavigationType
    {
        Internal,
        External
    }
}
