/*
 * Exposes a single parameterless Get method that returns a string.
 */
namespace Fenmetor.BribeTec.Common.Util
{
    public interface IBaseAssetsUrl
    {
        string Get();
    }
}
