/*
 * Lists gender values with fixed numbers from 1 to 4. The default value 0 matches no member.
 */
namespace Fenmetor.BribeTec.Common.Data.Service
{
    public enum Gender
    {
        Male = 1,
        Female = 2,
        Other = 3,
        Unknown = 4
    }
}
