using Fenmetor.BribeTec.Common.Data;
using System;
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Common.Services
{
    /// <summary>
    /// Holds the signed-in session state and the calls that create, refresh and end it.
    /// </summary>
    public interface IAuthorizationService
    {
        /// <summary>
        /// Gets or sets the authentication token of the user
        /// </summary>
        string AuthToken { get; set; }


        /// <summary>
        /// Gets or sets the currently logged in user
        /// </summary>
        UserInfo CurrentUser { get; set; }
                   
        

        /// <summary>
        /// Check whether the user is still valid by polling the API
        /// </summary>
        DateTime IsUserValidCheckDate { get; set; }


        /// <summary>
        /// Check whether the user is authenticating. If this property is false it means that we are waiting for a user to be fetched.
        /// </summary>
        bool IsUserAuthenticating { get; set; }

        /// <summary>
        /// Obtains a new user account through browser flow
        /// </summary>
        /// <returns>Newly obtained user account</returns>
        Task<UserAccount> AuthenticateUserAsync();

        /// <summary>
        /// Updates the sign-in user account with new account details.
        /// </summary>
        /// <param name="account">The updated user account</param>
        /// <returns>async task</returns>
        Task UpdateUserAccount(UserAccount account);

        /// <summary>
        /// This method logs out a user by clearing out token, account and reseting app properties.
        /// </summary>
        /// <returns>asynchronous task</returns>
        Task LogOut();

        /// <summary>
        /// This method retrieves details for currently logged in user.
        /// </summary>
        /// <returns>Returns user details object</returns>
        Task<UserInfo> GetCurrentlySignedInUserDetailsAsync();

        /// <summary>
        /// This method updates details for currently logged in user.
        /// </summary>
        /// <returns>async task</returns>
        Task UpdateUserDetails(UserInfo userInfo);

        /// <summary>
        /// This methods checks if logged in user is still active
        /// </summary>
        /// <returns>Boolean value if user is still active</returns>
        Task<bool> CheckUserIsActive();

        /// <summary>
        /// This methods returns currently logged in Employee details
        /// </summary>
        /// <returns>null or <see cref="EmployeeDetails"/></returns>
        Task<EmployeeDetails> GetCurrentEmployee();
    }
}
