/*
 * Wraps one SQLiteAsyncConnection and forwards each generic read, write and table call to the
 * sqlite-net async API, with an optional step through SQLiteNetExtensions for reading related
 * rows. The connection is opened once in the constructor and shared by all calls. The batch
 * methods write one item at a time, each awaited before the next.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Helpers;
using SQLite;

namespace Fenmetor.BribeTec.Client.Core.Helpers
{
    /// <summary>
    /// One local SQLite database ("User", "Nav", ...) in the app's data folder. An update of a row
    /// that is not stored yet inserts it. Every await resumes off the calling thread, because
    /// callers block on some of these calls.
    /// </summary>
    public class SqliteRepository : ISqliteRepository
    {
        public SqliteRepository(string databaseName, IFileHelper fileHelper)
        {
            // The file is named after the database, so "Nav" becomes "Nav.db3" under the folder
            // the file helper resolves; the Create flag makes a missing file on first open instead
            // of failing.
            Database = new SQLiteAsyncConnection(fileHelper.GetLocalFilePath($"{databaseName}.db3"), SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
        }

        public SQLiteAsyncConnection Database { get; set; }

        public Task CreateTable<T>() where T : new()
        {
            return Database.CreateTableAsync<T>();
        }

        public Task DropTable<T>() where T : new()
        {
            return Database.DropTableAsync<T>();
        }

        public async Task<int> DeleteAllItems<T>() where T : class
        {
            // DeleteAllAsync takes a table mapping rather than a type, so the mapping for T is
            // fetched first; the result is the number of rows removed, zero for an empty table.
            var mapping = await Database.GetMappingAsync(typeof(T)).ConfigureAwait(false);
            return await Database.DeleteAllAsync(mapping).ConfigureAwait(false);
        }

        public Task<int> DeleteItemAsync<T>(T item) where T : class
        {
            return Database.DeleteAsync(item);
        }

        public async Task<IEnumerable<T>> GetItemsAsync<T>() where T : new()
        {
            // Reads through SQLiteNetExtensions so relationship properties are filled along with
            // the rows, unlike GetItemAsync, which reads a single row by primary key with
            // FindAsync.
            return await SQLiteNetExtensions.Extensions.ReadOperations.GetAllWithRelationshipsAsync<T>(Database).ConfigureAwait(false);
        }

        public Task<T> GetItemAsync<T, Ti>(Ti id) where T : new()
        {
            return Database.FindAsync<T>(id);
        }

        public Task InsertItemAsync<T>(T item) where T : class
        {
            return Database.InsertAsync(item);
        }

        public Task InsertItemsAsync<T>(IEnumerable<T> items) where T : class
        {
            return Database.InsertAllAsync(items);
        }

        public Task InsertOrUpdateAsync<T>(T item) where T : class
        {
            return Database.InsertOrReplaceAsync(item);
        }

        public async Task InsertOrUpdateItemsAsync<T>(IEnumerable<T> items) where T : class
        {
            // Each item is its own awaited statement with no enclosing transaction, so an
            // exception partway leaves the items before it already written.
            foreach (var item in items)
            {
                await Database.InsertOrReplaceAsync(item).ConfigureAwait(false);
            }
        }

        public async Task UpdateItemAsync<T>(T item) where T : class
        {
            // UpdateAsync returns the number of rows changed; zero means no stored row has this
            // primary key, so the item is inserted instead.
            if (await Database.UpdateAsync(item).ConfigureAwait(false) == 0)
            {
                await Database.InsertAsync(item).ConfigureAwait(false);
            }
        }

        public async Task UpdateItemsAsync<T>(IEnumerable<T> items) where T : class
        {
            foreach (var item in items)
            {
                // Going through UpdateItemAsync gives each item the same update-then-insert rule,
                // one item at a time.
                await UpdateItemAsync(item).ConfigureAwait(false);
            }
        }
    }
}
