// Stand-in for Fenmetor.RestClient's RestRequest, ContentTypes and ParameterEncoding (the maker's
// REST client library, not served here), written from the callers in ProtonClient, RestService and
// GlobalSearchService: a resource relative to the client's BaseUrl, query pairs, headers and a
// body that is JSON, multipart form data or a url-encoded form.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;

namespace Fenmetor.RestClient
{
    public enum ContentTypes
    {
        Json,
        MultipartFormData,
        Form
    }

    /// <summary>Where a named parameter goes; both kinds become fields of a form or multipart body.</summary>
    public enum ParameterEncoding
    {
        RequestBody,
        UrlSegment
    }

    public class RestRequest
    {
        private readonly List<KeyValuePair<string, string>> _query = new List<KeyValuePair<string, string>>();
        private readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();
        private readonly List<(string Name, byte[] Data, string FileName, string ContentType)> _files = new List<(string, byte[], string, string)>();
        private bool _hasBody;
        private object _body;

        public RestRequest() : this("")
        {
        }

        public RestRequest(string resource) : this(resource, HttpMethod.Get)
        {
        }

        public RestRequest(string resource, HttpMethod method) : this(resource, method, ContentTypes.Json)
        {
        }

        public RestRequest(string resource, HttpMethod method, ContentTypes contentType)
        {
            Resource = resource;
            Method = method;
            ContentType = contentType;
        }

        internal string Resource { get; }

        public HttpMethod Method { get; set; }

        public ContentTypes ContentType { get; set; }

        /// <summary>An XML answer is bound from the root element's first child, not from the root.</summary>
        public bool IgnoreRootElement { get; set; }

        internal Dictionary<string, string> Headers { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public void AddHeader(string name, string value) => Headers[name] = value;

        public void AddQueryString(string name, string value) => _query.Add(new KeyValuePair<string, string>(name, value));

        public void AddQueryString(string name, int value) => AddQueryString(name, value.ToString(System.Globalization.CultureInfo.InvariantCulture));

        /// <summary>The JSON body (null is sent as JSON null).</summary>
        public void AddParameter(object body)
        {
            _body = body;
            _hasBody = true;
        }

        public void AddParameter(string name, string value, ParameterEncoding encoding) => _fields.Add(new KeyValuePair<string, string>(name, value));

        public void AddFileParameter(string name, byte[] data, string fileName, string contentType) => _files.Add((name, data, fileName, contentType));

        /// <summary>BaseUrl and resource joined as text, then the query pairs url-encoded.</summary>
        internal string BuildUrl(string baseUrl)
        {
            var url = baseUrl ?? "";
            var resource = Resource ?? "";
            url = url.EndsWith("/") && resource.StartsWith("/") ? url + resource.Substring(1) : url + resource;
            if (_query.Count == 0)
            {
                return url;
            }
            var separator = !url.Contains("?") ? "?" : url.EndsWith("?") || url.EndsWith("&") ? "" : "&";
            return url + separator + string.Join("&", _query.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
        }

        internal HttpContent BuildContent()
        {
            switch (ContentType)
            {
                case ContentTypes.MultipartFormData when _fields.Count > 0 || _files.Count > 0:
                    var multipart = new MultipartFormDataContent();
                    foreach (var field in _fields)
                    {
                        multipart.Add(new StringContent(field.Value ?? "", Encoding.UTF8), field.Key);
                    }
                    foreach (var file in _files)
                    {
                        var part = new ByteArrayContent(file.Data ?? Array.Empty<byte>());
                        if (!string.IsNullOrEmpty(file.ContentType))
                        {
                            part.Headers.ContentType = MediaTypeHeaderValue.Parse(file.ContentType);
                        }
                        multipart.Add(part, file.Name, file.FileName ?? file.Name);
                    }
                    return multipart;
                case ContentTypes.Form when _fields.Count > 0:
                    return new FormUrlEncodedContent(_fields);
                default:
                    return _hasBody ? new StringContent(JsonConvert.SerializeObject(_body), Encoding.UTF8, "application/json") : null;
            }
        }
    }
}
