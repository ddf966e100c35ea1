/*
 * Context kinds, passed to INavigationStore when it reads cached view contexts.
 */
namespace Fenmetor.BribeTec.Common.Data
{
    public enum ContextType
    {
        NoContext,
        Customer,
        Centre
    }
}
