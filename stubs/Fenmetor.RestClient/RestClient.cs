// Stand-in for Fenmetor.RestClient's RestClient (the maker's REST client library, not served
// here), written from its callers: ProtonClient derives from it; RestService and
// GlobalSearchService create one per call. Sends real HTTP through HttpClient; non-2xx answers do
// not throw, network errors and timeouts do. The response stays buffered and undisposed so that
// callers can read its body again.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Newtonsoft.Json;

namespace Fenmetor.RestClient
{
    public class RestClient
    {
        private static readonly HttpMessageHandler Handler = new SocketsHttpHandler();
        private readonly HttpClient _http;
        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public RestClient(TimeSpan timeout)
        {
            _http = new HttpClient(Handler, false) { Timeout = timeout };
        }

        /// <summary>Prefix of every request address; the request's resource is appended to it.</summary>
        public string BaseUrl { get; set; }

        /// <summary>Sent as the User-Agent header when set.</summary>
        public string UserAgent { get; set; }

        /// <summary>"product/version", the version being the running application's.</summary>
        public void SetUserAgent(string product) => UserAgent = Product(product, Assembly.GetEntryAssembly());

        /// <summary>"product/version", the version being that of T's assembly.</summary>
        public void SetUserAgent<T>(string product) => UserAgent = Product(product, typeof(T).Assembly);

        /// <summary>A header sent with every request of this client.</summary>
        public void AddHeader(string name, string value) => _headers[name] = value;

        public Task<RestResponse<T>> ExecuteAsync<T>(RestRequest request) => SendAsync<T>(request);

        public async Task<RestResponse<T>> SendAsync<T>(RestRequest request, CancellationToken cancellationToken = default)
        {
            var message = new HttpRequestMessage(request.Method ?? HttpMethod.Get, request.BuildUrl(BaseUrl)) { Content = request.BuildContent() };
            if (!string.IsNullOrEmpty(UserAgent))
            {
                message.Headers.TryAddWithoutValidation("User-Agent", UserAgent);
            }
            foreach (var header in _headers.Concat(request.Headers))
            {
                message.Headers.Remove(header.Key);
                if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                {
                    message.Content?.Headers.Remove(header.Key);
                    message.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }

            var httpResponse = await _http.SendAsync(message, HttpCompletionOption.ResponseContentRead, cancellationToken).ConfigureAwait(false);
            await httpResponse.Content.LoadIntoBufferAsync().ConfigureAwait(false);
            var response = new RestResponse<T>(httpResponse);
            if (httpResponse.IsSuccessStatusCode)
            {
                var bytes = await httpResponse.Content.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false);
                if (bytes.Length > 0)
                {
                    try
                    {
                        var text = await httpResponse.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                        response.Content = (T)Deserialize(typeof(T), bytes, text, httpResponse.Content.Headers.ContentType?.MediaType ?? "", request.IgnoreRootElement);
                    }
                    catch (Exception e)
                    {
                        response.Exception = e;
                    }
                }
            }
            return response;
        }

        private static object Deserialize(Type type, byte[] bytes, string text, string mediaType, bool ignoreRootElement)
        {
            if (type == typeof(string))
            {
                return text;
            }
            if (type == typeof(byte[]) && !mediaType.Contains("json"))
            {
                return bytes;
            }
            if (mediaType.Contains("xml") || ignoreRootElement || text.TrimStart().StartsWith("<"))
            {
                // IgnoreRootElement binds the root's first child (an RSS <rss> gives its <channel>).
                // A data contract reads its members in name order, a feed writes them in its own
                // order, so every element's children are put in name order first.
                var element = XDocument.Parse(text).Root;
                if (ignoreRootElement)
                {
                    element = element.Elements().First();
                }
                foreach (var e in element.DescendantsAndSelf().ToList())
                {
                    e.ReplaceNodes(e.Nodes().OrderBy(n => n is XElement x ? x.Name.LocalName : "", StringComparer.Ordinal).ToList());
                }
                using (var reader = element.CreateReader())
                {
                    return new DataContractSerializer(type).ReadObject(reader);
                }
            }
            return JsonConvert.DeserializeObject(text, type);
        }

        private static string Product(string product, Assembly assembly)
        {
            var version = assembly?.GetName().Version;
            return version == null ? product : $"{product}/{version}";
        }
    }
}
