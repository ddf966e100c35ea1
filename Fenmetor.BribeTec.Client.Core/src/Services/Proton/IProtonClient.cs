/*
 * Describes an asynchronous client that addresses resources by endpoint. It covers list and single
 * reads, create, update, delete and file upload, with every type argument constrained to a
 * reference type. Reads can take a Query and an optional RequestMode, and one list overload and
 * one post overload also take a Continuation.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Common.Helpers;

namespace Fenmetor.BribeTec.Client.Core.Services.Proton
{
    public interface IProtonClient
    {
        Task<IEnumerable<TResult>> GetListAsync<TResult>(string resourceEndpoint) where TResult : class;

        Task<IEnumerable<TResult>> GetListAsync<TResult>(string resourceEndpoint, Query query, RequestMode? mode = null) where TResult : class;

        /// <summary>
        /// Because mode has no default here, a call passing only endpoint and query, or endpoint,
        /// query and mode, binds to the previous overload; this one is chosen only when a
        /// continuation is passed.
        /// </summary>
        Task<IEnumerable<TResult>> GetListAsync<TResult>(string resourceEndpoint, Query query, RequestMode? mode, Continuation continuation = null) where TResult : class;

        Task<TResult> GetAsync<TResult>(string resourceEndpoint) where TResult : class;

        Task<TResult> GetAsync<TResult>(string resourceEndpoint, string id, RequestMode? mode = null) where TResult : class;

        Task<TResult> GetAsync<TResult>(string resourceEndpoint, string id, Query query, RequestMode? mode = null) where TResult : class;

        Task<TEntity> PostAsync<TEntity>(string resourceEndpoint, TEntity entity) where TEntity : class;

        /// <summary>
        /// Sends one entity type and returns a different result type.
        /// </summary>
        Task<TResult> PostAsync<TEntity, TResult>(string resourceEndpoint, TEntity entity) where TEntity : class where TResult : class;

        /// <summary>
        /// The only member that takes a CancellationToken.
        /// </summary>
        Task<TResult> PostAsync<TEntity, TResult>(string resourceEndpoint, TEntity entity, Continuation continuationToken, CancellationToken cancellationToken) where TEntity : class where TResult : class;

        Task<TEntity> PutAsync<TEntity>(string resourceEndpoint, string id, TEntity entity) where TEntity : class;

        /// <summary>
        /// Unlike the other PutAsync, takes no id and returns a result type separate from the
        /// entity.
        /// </summary>
        Task<TResult> PutAsync<TEntity, TResult>(string resourceEndpoint, TEntity entity) where TEntity : class where TResult : class;

        Task<TResult> DeleteAsync<TResult>(string resourceEndpoint, string id) where TResult : class;

        Task<TResult> DeleteAsync<TResult>(string resourceEndpoint) where TResult : class;

        /// <summary>
        /// Uploads a list of untyped request items and returns a typed result.
        /// </summary>
        Task<TResult> PostFilesAsync<TResult>(string resourceEndpoint, List<object> requestData) where TResult : class;
    }
}
