using Fenmetor.BribeTec.Common.Data;
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Common.Services
{

    /// <summary>
    /// Raw API calls for the session; every call takes the token explicitly.
    /// </summary>
    public interface IRestService
    {
        /// <summary>
        /// Calls the API sign out method to sign out a currently logged in user.
        /// </summary>
        /// <param name="token">The authentication token of the currently logged in user.</param>
        /// <returns>Asynchronous method</returns>
        Task SignOutUserAsync(string token);

        /// <summary>
        /// Retrieves the user information from the API
        /// </summary>
        /// <param name="token">The authentication token.</param>
        /// <returns>Asynchronous method</returns>
        Task<UserInfo> GetUserAsync(string token);

        /// <summary>
        /// Calls the API validation method to check whether a token is still valid.
        /// </summary>
        /// <param name="token">The authentication token.</param>
        /// <returns>Asynchronous method</returns>
        Task<bool> CheckTokenIsValid(string token);
    }
}
