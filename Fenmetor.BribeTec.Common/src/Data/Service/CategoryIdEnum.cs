/*
 * Holds two category identifiers with fixed values, 16 and 25. The default value 0 matches neither
 * of them.
 */
namespace Fenmetor.BribeTec.Common.Data.Service
{
    public enum CategoryIdEnum
    {
        FullCancellation = 16,
        EarlyTermination = 25
    }
}
