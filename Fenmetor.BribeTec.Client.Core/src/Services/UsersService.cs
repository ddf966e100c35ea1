/*
 * Looks up internal users by a search prefix through the API service and maps each result to a
 * SelectUserItem for selection lists. Null is returned both for no matches and for any failure,
 * and failures are reported to telemetry instead of propagating.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Diagnostics;

namespace Fenmetor.BribeTec.Client.Core.Services
{
    /// <inheritdoc />
    public class UsersService : IUsersService
    {
        private readonly IApiService _apiService;

        /// <summary>
        /// Initializes a new instance of the <see cref="UsersService"/> class.
        /// </summary>
        /// <param name="apiService">The <see cref="IApiService"/> used for service request.</param>
        public UsersService(IApiService apiService)
        {
            _apiService = apiService;
        }

        /// <inheritdoc/>
        public async Task<IEnumerable<SelectUserItem>> GetInternalUsersAsync(string searchParam)
        {
            try
            {
                // A trailing asterisk is appended, so "ann" becomes "ann*", and a null searchParam
                // gives "*".
                var centreInternalUsers = await _apiService.GetInternalUsers(searchParam + "*").ConfigureAwait(false);

                if (centreInternalUsers is null || !centreInternalUsers.Any())
                {
                    return null;
                }

                // Mapping runs inside the try because the List constructor enumerates at once; an
                // exception while mapping any user discards the whole list and returns null.
                return new List<SelectUserItem>(centreInternalUsers.Select(user => new SelectUserItem
                {
                    Id = user.Id,
                    FirstName = user.FirstName,
                    LastName = user.LastName,
                    EmailAddress = user.Email.EmailValue,
                    IsActive = user.IsActive
                }));
            }
            catch (System.Exception ex)
            {
                Telemetry.TrackError(ex);
                return null;
            }
        }
    }
}
