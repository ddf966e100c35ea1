/*
 * Captures one REST call as an event named by the fixed key ServiceCall. It records the resource,
 * HTTP method, duration and user id. When an HTTP response exists it adds the endpoint and status.
 * On a failed status it also adds the exception text and the response body.
 */
using Fenmetor.RestClient;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class ProtonCallEvent<T> : BaseEvent where T : class
    {
        public static string Key { get => "ServiceCall"; }

        public ProtonCallEvent(string serviceMethod, double duration, RestRequest request, RestResponse<T> response, string userId) : base(Key)
        {
            // A null request gives a null method value instead of throwing. The duration is
            // formatted with the invariant culture, so 12.5 is always written 12.5, never 12,5.
            var properties = new Dictionary<string, string>
            {
                { "resource", serviceMethod },
                { "method", request?.Method?.ToString() },
                { "duration", duration.ToString(CultureInfo.InvariantCulture) },
                { "userId", userId }
            };

            if (response?.HttpResponseMessage != null)
            {
                properties.Add("endpoint", response.HttpResponseMessage.RequestMessage?.RequestUri.AbsoluteUri);
                properties.Add("status", response.HttpResponseMessage.StatusCode.ToString());

                if (!response.HttpResponseMessage.IsSuccessStatusCode)
                {
                    // Error details are added only for a status that is not successful, so a
                    // successful response whose exception is set records no exception text.
                    if (response.Exception != null)
                    {
                        properties.Add("deserializationException", response.Exception.ToString());
                    }

                    if (response.HttpResponseMessage.Content != null)
                    {
                        // Reading the body through Result blocks the calling thread until the
                        // content has been read.
                        properties.Add("errorResponse", response.HttpResponseMessage.Content.ReadAsStringAsync().Result);
                    }
                }
            }

            // Replaces the empty dictionary that the base constructor created.
            this.Properties = properties;
        }
    }
}
