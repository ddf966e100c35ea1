/*
 * Internal contract that reports, as a bool, whether user access is granted.
 */
namespace Fenmetor.BribeTec.Common.Services
{
    internal interface IAuthorizable
    {
        bool HasUserAccess();
    }
}
