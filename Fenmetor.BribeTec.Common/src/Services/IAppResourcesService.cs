namespace Fenmetor.BribeTec.Common.Services
{
    /// <summary>
    /// This service provides access to application resources (i.e. images/styles/etc.)
    /// </summary>
    public interface IAppResourcesService
    {
        /// <summary>
        /// Gets a resource of a defined type
        /// </summary>
        /// <typeparam name="T">The type that the resource is cast to</typeparam>
        /// <param name="key">The unique key of the resource</param>
        /// <returns>An application resource</returns>
        T GetResource<T>(string key) where T : new();
    }
}
