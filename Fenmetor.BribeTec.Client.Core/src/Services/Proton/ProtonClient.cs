/*
 * Wraps a REST base client for an HTTP service. Each call method builds a request with query
 * pairs, version and continuation headers, sends it through the base `SendAsync`, times it with a
 * stopwatch, reports it to telemetry, then disposes the raw `HttpResponseMessage` and returns the
 * deserialized content. A `Continuation` passed to `GetListAsync` or `PostAsync` is shared mutable
 * state between caller and client. Its `Token` goes out as a header and is overwritten from the
 * response header, so repeated calls walk successive pages. Every constructor chains to the one
 * taking a timeout, which fixes `BaseUrl` and the default headers once per instance.
 */
namespace Fenmetor.BribeTec.Client.Core.Services.Proton
{
    using Helpers;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;
    using Fenmetor.BribeTec.Common.Data;
    using Diagnostics;
    using Diagnostics.Events;
    using Newtonsoft.Json;
    using Rest = RestClient;
    using Fenmetor.BribeTec.Common.Helpers;

    [ExcludeFromCodeCoverage]
    public class ProtonClient : Rest.RestClient, IProtonClient
    {
        /// <summary>
        /// Becomes the path segment "api/v1/" when callers do not pass a version.
        /// </summary>
        private const string DefaultVersion = "1";
        /// <summary>
        /// Kept only so every telemetry event can be tagged with the user.
        /// </summary>
        private readonly string _userId;

        public ProtonClient(string baseServiceUrl, string apiEndpoint, string subscriptionKey, string userId, TimeSpan timeout,
            string accessToken = "", string version = DefaultVersion) : base(timeout)
        {
            _userId = userId;
            SetUserAgent<ProtonClient>("ProtonClient");

            // With base "b", endpoint "e" and version "1" this yields "b/e/api/v1/". The trailing
            // slash lets relative resource endpoints append directly.
            BaseUrl = $"{baseServiceUrl}/{apiEndpoint}/api/v{version}/";
            // Only null drops the versioned segment. An empty string still produces "b/e/api/v/"
            // because the format above has already run.
            if (version == null)
            {
                BaseUrl = $"{baseServiceUrl}/{apiEndpoint}/";
            }

            // The default empty token means no Authorization header is sent at all.
            if (!string.IsNullOrEmpty(accessToken))
            {
                AddHeader("Authorization", $"Bearer {accessToken}");
            }

            AddHeader("Ocp-Apim-Subscription-Key", subscriptionKey);
        }

        /// <summary>
        /// Fixes the timeout at 100 seconds when none is given.
        /// </summary>
        public ProtonClient(string baseServiceUrl, string apiEndpoint, string subscriptionKey, string userId,
            string accessToken = "", string version = DefaultVersion) : this(baseServiceUrl, apiEndpoint, subscriptionKey, userId,
            TimeSpan.FromSeconds(100), accessToken, version)
        {
            // Nothing to do
        }

        /// <summary>
        /// Note that the access token is the second argument here but a later one in the other
        /// overloads. Endpoint, key and version all come from `apiDefinition`, which is
        /// dereferenced before any body runs.
        /// </summary>
        public ProtonClient(string baseServiceUrl, string accessToken, ApiDefinition apiDefinition, string userId) : this(
            baseServiceUrl, apiDefinition.Endpoint, apiDefinition.SubscriptionKey, userId, TimeSpan.FromSeconds(100),
            accessToken, apiDefinition.Version)
        {
            // Nothing to do
        }

        public ProtonClient(string baseServiceUrl, string accessToken, ApiDefinition apiDefinition, string userId, TimeSpan timeout) : this(
            baseServiceUrl, apiDefinition.Endpoint, apiDefinition.SubscriptionKey, userId, timeout,
            accessToken, apiDefinition.Version)
        {
            // Nothing to do
        }

        #region GET

        public Task<IEnumerable<TResult>> GetListAsync<TResult>(string resourceEndpoint) where TResult : class
        {
            // Passes no query, mode or continuation, so the request is the bare endpoint.
            return GetListAsync<TResult>(resourceEndpoint, null);
        }

        public async Task<IEnumerable<TResult>> GetListAsync<TResult>(string resourceEndpoint, Query query, RequestMode? mode = null) where TResult : class
        {
            return await GetListAsync<TResult>(resourceEndpoint, query, mode, null).ConfigureAwait(false);
        }

        /// <summary>
        /// Central list call that the shorter overloads funnel into. The result is never null: a
        /// missing response or body becomes an empty sequence.
        /// </summary>
        public async Task<IEnumerable<TResult>> GetListAsync<TResult>(string resourceEndpoint, Query query, RequestMode? mode, Continuation continuation = null) where TResult : class
        {
            var stopWatch = Stopwatch.StartNew();
            var request = new Rest.RestRequest(resourceEndpoint);
            if (query != null)
            {
                // Pairs with null or empty values are dropped so they do not appear as blank
                // parameters.
                foreach (var queryParameter in query.ToQueryPairs().Where(q => !string.IsNullOrEmpty(q.Value)))
                {
                    request.AddQueryString(queryParameter.Key, queryParameter.Value);
                }
            }

            if (mode != null)
            {
                // Sends the enum member's name, not its numeric value.
                request.AddQueryString("mode", mode.Value.ToString());
            }

            if (continuation != null)
            {
                // Only a null token is skipped here. An empty string token is still sent, unlike
                // in `PostAsync`, which checks for empty too.
                if (continuation.Token != null)
                {
                    request.AddHeader("x-foundation-continuation", continuation.Token);
                }
                // A page size of zero or less adds no pageSize parameter.
                if (continuation.PageSize > 0)
                {
                    request.AddQueryString("pageSize", continuation.PageSize);
                }
            }
            // These endpoints get version header "3" for list calls, while the single-item, POST
            // and PUT paths send "2". Matching is exact string comparison, except for the
            // "sales?page=" substring, which is guarded so a null endpoint is not searched.
            if (resourceEndpoint == "async/absences/me" || resourceEndpoint == "async/absences" || resourceEndpoint == "daily-status/me" || (!string.IsNullOrEmpty(resourceEndpoint) && resourceEndpoint.Contains("sales?page=")))
            {
                request.AddHeader("TeamHub-Version", "3");
            }
            var response = await SendAsync<IEnumerable<TResult>>(request).ConfigureAwait(false);

            // Reporting happens before the null checks, so empty or failed calls are still timed
            // and tracked.
            ReportServiceCall(resourceEndpoint, stopWatch.ElapsedMilliseconds, request, response, _userId);

            // Returning here leaves any continuation untouched: its `Token` and `IsTokenUsed` keep
            // their previous values.
            if (response == null || response.Content == null)
            {
                return Enumerable.Empty<TResult>();
            }

            if (response.HttpResponseMessage != null)
            {
                if (continuation != null)
                {
                    // Unlike `PostAsync`, this runs regardless of status code. A response without
                    // the header sets `Token` to null, so a caller looping until the token is null
                    // stops after the last page.
                    continuation.IsTokenUsed = true;
                    continuation.Token = response.HttpResponseMessage.Headers.Contains("x-foundation-continuation") ? response.HttpResponseMessage.Headers.GetValues("x-foundation-continuation").FirstOrDefault() : null;
                }
                // Headers are read before disposal because the message is unusable afterwards.
                response.HttpResponseMessage.Dispose();
            }
            return response.Content;
        }

        public async Task<TResult> GetAsync<TResult>(string resourceEndpoint) where TResult : class
        {
            // Without a query or id, the endpoint is used as the full relative path. A null
            // response yields null rather than throwing.
            var stopWatch = Stopwatch.StartNew();
            var request = new Rest.RestRequest(resourceEndpoint);
            var response = await SendAsync<TResult>(request).ConfigureAwait(false);
            ReportServiceCall(resourceEndpoint, stopWatch.ElapsedMilliseconds, request, response, _userId);
            response?.HttpResponseMessage?.Dispose();
            return response?.Content;
        }

        public async Task<TResult> GetAsync<TResult>(string resourceEndpoint, string id, RequestMode? mode = null) where TResult : class
        {
            return await GetAsync<TResult>(resourceEndpoint, id, null, mode).ConfigureAwait(false);
        }

        public async Task<TResult> GetAsync<TResult>(string resourceEndpoint, string id, Query query, RequestMode? mode = null) where TResult : class
        {
            var stopWatch = Stopwatch.StartNew();
            // The id becomes a path segment: "items" and "42" give "items/42". The version check
            // below still looks at the endpoint without the id.
            var request = new Rest.RestRequest($"{resourceEndpoint}/{id}");
            if (query != null)
            {
                // Same filtering as the list call: empty or null values are not sent.
                foreach (var queryParameter in query.ToQueryPairs())
                {
                    if (!string.IsNullOrEmpty(queryParameter.Value))
                    {
                        request.AddQueryString(queryParameter.Key, queryParameter.Value);
                    }
                }
            }
            if (mode != null)
            {
                request.AddQueryString("mode", mode.Value.ToString());
            }
            if (resourceEndpoint == "async/absences/me" || resourceEndpoint == "async/absences" || resourceEndpoint == "daily-status/me")
            {
                request.AddHeader("TeamHub-Version", "2");
            }
            var response = await SendAsync<TResult>(request).ConfigureAwait(false);
            ReportServiceCall(resourceEndpoint, stopWatch.ElapsedMilliseconds, request, response, _userId);
            response?.HttpResponseMessage?.Dispose();

            return response?.Content;
        }
        #endregion

        #region POST

        /// <summary>
        /// Uses the same type for the request body and the deserialized reply.
        /// </summary>
        public Task<TEntity> PostAsync<TEntity>(string resourceEndpoint, TEntity entity) where TEntity : class
        {
            return PostAsync<TEntity, TEntity>(resourceEndpoint, entity);
        }

        public Task<TResult> PostAsync<TEntity, TResult>(string resourceEndpoint, TEntity entity) where TEntity : class where TResult : class
        {
            return PostAsync<TEntity, TResult>(resourceEndpoint, entity, null);
        }

        public async Task<TResult> PostAsync<TEntity, TResult>(string resourceEndpoint, TEntity entity, Continuation continuationToken, CancellationToken cancellationToken = default(CancellationToken)) where TEntity : class where TResult : class
        {
            var stopWatch = Stopwatch.StartNew();
            // The entity is serialized as the JSON body.
            var request = new Rest.RestRequest(resourceEndpoint, HttpMethod.Post, Rest.ContentTypes.Json);
            request.AddParameter(entity);
            if (resourceEndpoint == "async/absences/me" || resourceEndpoint == "async/absences" || resourceEndpoint == "daily-status/me")
            {
                request.AddHeader("TeamHub-Version", "2");
            }
            // Null and empty tokens are both skipped here.
            if (continuationToken != null && !string.IsNullOrEmpty(continuationToken.Token))
            {
                request.AddHeader("x-foundation-continuation", continuationToken.Token);
            }

            var response = await SendAsync<TResult>(request, cancellationToken).ConfigureAwait(false);
            ReportServiceCall(resourceEndpoint, stopWatch.ElapsedMilliseconds, request, response, _userId);

            // `TResult` is a class, so this returns null.
            if (response == null)
            {
                return default(TResult);
            }

            if (response.HttpResponseMessage != null)
            {
                // The continuation advances only on success. After a failure the caller still
                // holds the same `Token` and `IsTokenUsed` flag and can resend the same page
                // request.
                if (response.HttpResponseMessage.IsSuccessStatusCode)
                {
                    if (continuationToken != null)
                    {
                        continuationToken.IsTokenUsed = true;
                        continuationToken.Token = response.HttpResponseMessage.Headers.Contains("x-foundation-continuation") ? response.HttpResponseMessage.Headers.GetValues("x-foundation-continuation").FirstOrDefault() : null;
                    }
                }
                response.HttpResponseMessage.Dispose();
            }
            return response.Content;
        }

        /// <summary>
        /// Builds a multipart body from a mixed list. `FileModel` items become "attachment" file
        /// parts; anything else is JSON-serialized into an "object" part.
        /// </summary>
        public async Task<TResponse> PostFilesAsync<TResponse>(string resourceEndpoint, List<object> requestData) where TResponse : class
        {
            var stopWatch = Stopwatch.StartNew();
            var request = new Rest.RestRequest(resourceEndpoint, HttpMethod.Post, Rest.ContentTypes.MultipartFormData);
            foreach (var parameter in requestData)
            {
                if (parameter is FileModel file)
                {
                    // `Convert.FromBase64String` throws `FormatException` if the content is not
                    // valid base64, before any request is sent.
                    request.AddFileParameter("attachment",
                        Convert.FromBase64String(file.Base64Content),
                        file.FileName,
                        file.ContentType);
                }
                else
                {
                    request.AddParameter("object", JsonConvert.SerializeObject(parameter), Rest.ParameterEncoding.RequestBody);
                }
            }
            var response = await SendAsync<TResponse>(request).ConfigureAwait(false);
            // Validation runs before reporting, so a non-success status throws
            // `ProtonClientException` and that upload is never tracked.
            await ValidateResponse(response).ConfigureAwait(false);
            ReportServiceCall(resourceEndpoint, stopWatch.ElapsedMilliseconds, request, response, _userId);
            response.HttpResponseMessage.Dispose();

            return response.Content;
        }

        #endregion

        #region PUT

        /// <summary>
        /// Here the id travels as a query parameter, not a path segment: "items" and "42" give
        /// "items?id=42". A null or empty id sends the bare endpoint.
        /// </summary>
        public async Task<TEntity> PutAsync<TEntity>(string resourceEndpoint, string id, TEntity entity) where TEntity : class
        {
            var stopWatch = Stopwatch.StartNew();
            var query = string.Empty;
            if (!string.IsNullOrEmpty(id))
            {
                query = "?id=" + id;
            }
            var request = new Rest.RestRequest($"{resourceEndpoint}{query}", HttpMethod.Put, Rest.ContentTypes.Json);
            request.AddParameter(entity);
            if (resourceEndpoint == "async/absences/me" || resourceEndpoint == "async/absences" || resourceEndpoint == "daily-status/me")
            {
                request.AddHeader("TeamHub-Version", "2");
            }
            var response = await SendAsync<TEntity>(request).ConfigureAwait(false);
            ReportServiceCall(resourceEndpoint, stopWatch.ElapsedMilliseconds, request, response, _userId);

            response?.HttpResponseMessage?.Dispose();

            return response?.Content;
        }

        public async Task<TResult> PutAsync<TEntity, TResult>(string resourceEndpoint, TEntity entity) where TEntity : class where TResult : class
        {
            var stopWatch = Stopwatch.StartNew();
            // A null endpoint becomes "", so the request targets `BaseUrl` itself. Telemetry still
            // receives the original null.
            var request = new Rest.RestRequest(resourceEndpoint ?? "", HttpMethod.Put, Rest.ContentTypes.Json);
            request.AddParameter(entity);
            var response = await SendAsync<TResult>(request).ConfigureAwait(false);
            ReportServiceCall(resourceEndpoint, stopWatch.ElapsedMilliseconds, request, response, _userId);

            response?.HttpResponseMessage?.Dispose();

            return response?.Content;
        }
        #endregion

        #region DELETE
        /// <summary>
        /// The id is appended with no separator: "items/" and "42" give "items/42", but "items"
        /// gives "items42". The endpoint must therefore already end with a slash.
        /// </summary>
        public Task<TResult> DeleteAsync<TResult>(string resourceEndpoint, string id) where TResult : class
        {
            return DeleteAsync<TResult>($"{resourceEndpoint}{id}");
        }

        public async Task<TResult> DeleteAsync<TResult>(string resourceEndpoint) where TResult : class
        {
            var stopWatch = Stopwatch.StartNew();
            var request = new Rest.RestRequest(resourceEndpoint, HttpMethod.Delete);
            var response = await SendAsync<TResult>(request).ConfigureAwait(false);
            ReportServiceCall(resourceEndpoint, stopWatch.ElapsedMilliseconds, request, response, _userId);
            response?.HttpResponseMessage?.Dispose();

            return response?.Content;
        }
        #endregion

        /// <summary>
        /// Throws only when a response message exists and reports failure. A missing message, or a
        /// successful one, passes silently.
        /// </summary>
        protected static async Task ValidateResponse<TResult>(Rest.RestResponse<TResult> response) where TResult : class
        {
            if (response.HttpResponseMessage?.IsSuccessStatusCode == false)
            {
                string serviceMessage;
                if (response.HttpResponseMessage.Content == null)
                {
                    serviceMessage = string.Empty;
                }
                else
                {
                    // The body is read as text first so it can be reused as the fallback message
                    // whichever way parsing goes.
                    var responseContent = await response.HttpResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
                    try
                    {
                        // For a body like {"message":"Not found","code":"x"} the exception text is
                        // "Not found". A JSON object without "message", or the literal null, falls
                        // back to the whole body.
                        var dictionary = (Dictionary<string, string>)JsonConvert.DeserializeObject(responseContent, typeof(Dictionary<string, string>));
                        serviceMessage = dictionary?.ContainsKey("message") == true ? dictionary["message"] : responseContent;
                    }
                    catch (JsonException)
                    {
                        // Non-JSON bodies such as plain text end up here and are used verbatim.
                        serviceMessage = responseContent;
                    }
                }
                // The status goes out as the enum name, for example "NotFound", not the numeric
                // code.
                throw new ProtonClientException(serviceMessage, response.HttpResponseMessage.StatusCode.ToString());
            }
        }

        private static void ReportServiceCall<TEntity>(string serviceMethod, double duration, Rest.RestRequest request, Rest.RestResponse<TEntity> response, string userId) where TEntity : class
        {
            //Against TeamHub issues, we won't track traces for Android or iOS.
            if (Xamarin.Forms.Device.Idiom == Xamarin.Forms.TargetIdiom.Phone || Xamarin.Forms.Device.Idiom == Xamarin.Forms.TargetIdiom.Tablet)
                return;
            // The event bundles the endpoint string, the elapsed milliseconds, the request, the
            // response and the user id.
            Telemetry.TrackEvent(new ProtonCallEvent<TEntity>(serviceMethod, duration, request, response, userId));
        }
    }
}
