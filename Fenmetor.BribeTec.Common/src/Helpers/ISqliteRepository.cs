/*
 * Defines generic CRUD operations over the SQLite async connection held in Database. Members that
 * build or read rows require new(), and members that take item instances require a class type.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;

namespace Fenmetor.BribeTec.Common.Helpers
{
    /// <summary>
    /// Wraps the SQLiteAsyncConnection so CRUD operations on the database can be done from anywhere.
    /// </summary>
    public interface ISqliteRepository
    {
        SQLiteAsyncConnection Database { get; set; }
        /// <summary>
        /// The new() constraint lets the SQLite library create instances of T when it maps a table.
        /// </summary>
        Task CreateTable<T>() where T : new();
        Task DropTable<T>() where T : new();
        /// <summary>
        /// The int results presumably give the number of rows affected.
        /// </summary>
        Task<int> DeleteAllItems<T>() where T : class;
        Task<int> DeleteItemAsync<T>(T item) where T : class;
        Task<IEnumerable<T>> GetItemsAsync<T>() where T : new();
        /// <summary>
        /// T is the row type and Ti is the type of the primary key passed as id.
        /// </summary>
        Task<T> GetItemAsync<T, Ti>(Ti id) where T : new();
        Task InsertItemAsync<T>(T item) where T : class;
        Task InsertItemsAsync<T>(IEnumerable<T> items) where T : class;
        Task InsertOrUpdateAsync<T>(T item) where T : class;
        Task InsertOrUpdateItemsAsync<T>(IEnumerable<T> items) where T : class;
        Task UpdateItemAsync<T>(T item) where T : class;
        Task UpdateItemsAsync<T>(IEnumerable<T> items) where T : class;
    }
}
