/*
 * Resolves instances from a container by type, or by type plus a string key.
 */
namespace Fenmetor.BribeTec.Common.Services
{
    public interface IContainerProvider
    {
        T Resolve<T>();
        T ResolveKeyed<T>(string key);
    }
}
