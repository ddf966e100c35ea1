/*
 * Whether data is transient (0) or final (1).
 */
namespace Fenmetor.BribeTec.Common.Data
{
    public enum DataVersion
    {
        Transient = 0,
        Final = 1
    }
}
