// Stand-in for the Microsoft.AppCenter, Microsoft.AppCenter.Analytics and Microsoft.AppCenter.Crashes
// packages (not served here): the App Center analytics and crash service. There is no service to
// send to, so each call writes what it received to trace output. Nothing here throws.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        /// <summary>The services started so far (Analytics, Crashes).</summary>
        internal static readonly HashSet<Type> Started = new HashSet<Type>();

        /// <summary>The user id sent with what follows; null before sign-in and after sign-out.</summary>
        internal static string UserId { get; private set; }

        /// <summary>Starts the services; the app secret is the one the platform head configured.</summary>
        public static void Start(params Type[] services)
        {
            foreach (var service in services ?? Array.Empty<Type>())
            {
                if (service != null && Started.Add(service))
                {
                    Write($"started {service.Name}");
                }
            }
        }

        public static void SetUserId(string userId)
        {
            UserId = userId;
            Write($"user id {userId ?? "(none)"}");
        }

        internal static void Write(string message) => Trace.WriteLine("AppCenter: " + message);

        internal static string Describe(IDictionary<string, string> properties) =>
            properties == null ? string.Empty : string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}"));
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        /// <summary>Recorded only once Analytics has been started, as the service does.</summary>
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            if (AppCenter.Started.Contains(typeof(Analytics)))
            {
                AppCenter.Write($"event {name} (user {AppCenter.UserId ?? "(none)"}) {AppCenter.Describe(properties)}");
            }
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        /// <summary>Recorded only once Crashes has been started, as the service does.</summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            if (AppCenter.Started.Contains(typeof(Crashes)))
            {
                AppCenter.Write($"error {exception?.GetType().Name}: {exception?.Message} (user {AppCenter.UserId ?? "(none)"}) {AppCenter.Describe(properties)}");
            }
        }
    }
}
