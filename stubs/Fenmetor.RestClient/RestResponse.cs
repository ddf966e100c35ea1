// Stand-in for Fenmetor.RestClient's RestResponse<T> (the maker's REST client library, not served
// here), written from its callers (ProtonClient, RestService, GlobalSearchService, ProtonCallEvent):
// the deserialized body, the HTTP answer itself, and the error met while deserializing.
using System;
using System.Net.Http;

namespace Fenmetor.RestClient
{
    public class RestResponse<T>
    {
        internal RestResponse(HttpResponseMessage httpResponseMessage)
        {
            HttpResponseMessage = httpResponseMessage;
        }

        /// <summary>The body bound to T; default when the status is not 2xx, the body is empty or binding failed.</summary>
        public T Content { get; internal set; }

        /// <summary>The answer, its body buffered; the caller disposes it.</summary>
        public HttpResponseMessage HttpResponseMessage { get; }

        /// <summary>The error met while binding the body, if any.</summary>
        public Exception Exception { get; internal set; }
    }
}
