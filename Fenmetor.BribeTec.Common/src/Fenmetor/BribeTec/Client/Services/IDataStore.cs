/*
 * Asynchronous store for items of type T. It can add, update and delete items, fetch one by id,
 * fetch all (optionally forcing a refresh) or by category, and run an initialization step.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Client.Services
{
    public interface IDataStore<T>
    {
        Task AddItemAsync(T item);

        Task UpdateItemAsync(T item);

        Task DeleteItemAsync(T item);

        Task<T> GetItemAsync(string id);

        Task<IEnumerable<T>> GetItemsAsync();

        Task<IEnumerable<T>> GetItemsAsync(bool forceRefresh);

        Task<IEnumerable<T>> GetItemsAsync(string category);

        Task InitializeAsync();
    }
}
