/*
 * Stores the user account asynchronously, with operations to get, add, update and delete it and to
 * initialize the store.
 */
using System.Threading.Tasks;
using Fenmetor.BribeTec.Common.Data;

namespace Fenmetor.BribeTec.Common.Services
{
    public interface IAccountStore
    {
        Task<UserAccount> GetAccountAsync();
        /// <summary>
        /// The forceRefresh flag chooses between this overload and the parameterless one. What it
        /// does is up to the implementation.
        /// </summary>
        Task<UserAccount> GetAccountAsync(bool forceRefresh);
        Task<bool> AddAccount(UserAccount item);
        Task<bool> UpdateAccountAsync(UserAccount item);
        /// <summary>
        /// Takes no argument, so the store holds a single account.
        /// </summary>
        Task<bool> DeleteAccount();
        Task InitializeAsync();
    }
}
