using System.Threading.Tasks;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;

namespace Fenmetor.BribeTec.Client.Core.Extensions
{
    public static class NavigationContextExtensions
    {
        /// <summary>
        /// Reads the cached context of the kind the type stands for: a chosen company (AccountContext)
        /// is the customer context, a location the centre context.
        /// </summary>
        public static Task<T> GetViewContext<T>(this INavigationContext navigationContext) where T : class
        {
            var contextType = typeof(T) == typeof(Location) ? ContextType.Centre : ContextType.Customer;
            return navigationContext.GetViewContext<T>(contextType);
        }
    }
}
