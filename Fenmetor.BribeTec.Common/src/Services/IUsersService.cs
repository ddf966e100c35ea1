using Fenmetor.BribeTec.Common.Data;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Common.Services
{
    /// <summary>
    /// Searches users inside the organisation.
    /// </summary>
    public interface IUsersService
    {
        /// <summary>
        /// This method searches for an internal user.
        /// </summary>
        /// <returns>Returns async task.</returns>
        Task<IEnumerable<SelectUserItem>> GetInternalUsersAsync(string searchParam);
    }
}
