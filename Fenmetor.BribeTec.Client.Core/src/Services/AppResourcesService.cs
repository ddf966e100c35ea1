/*
 * Looks up a key in the current application's resource dictionary and casts the value to T,
 * returning default(T) when the stored value is null.
 */
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.Services
{
    public class AppResourcesService: IAppResourcesService
    {

        public T GetResource<T>(string key) where T: new()
        {
            var resource = Application.Current.Resources[key];

            if (resource != null)
            {
                return (T) resource;
            }

            return default(T);
        }
    }
}
