/*
 * Static entry point that forwards telemetry events and errors to a shared list of providers set
 * by Init, and builds Tracker objects from a name and the calling member. Init has to run before
 * tracking calls have any providers to reach. Each tracking call walks the providers in order and
 * discards any exception raised along the way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Diagnostics
{
    public static class Telemetry
    {
        private static List<ITelemetryProvider> _providers;

        public static void Init(params ITelemetryProvider[] providers)
        {
            // ToList copies the array, so later changes to the caller's array do not reach this
            // list; calling Init again replaces it outright.
            _providers = providers.ToList();
        }

        public static Tracker CreateTracker(string name, [CallerMemberName] string callerMemberName = "")
        {
            var data = new TelemetryData
            {
                Name = name,
                CallerMemberName = callerMemberName
            };

            return new Tracker(data, null);
        }

        /// <summary>
        /// This method will be removed after migration to TelemetryService
        /// </summary>
        [Obsolete("This method is deprecated, use TelemertyService instead")]
        public static void TrackEvent(ITelemetryEvent @event)
        {
            // @event.Name is read before the try block below, so a null @event throws here instead
            // of being discarded.
            TrackEvent(@event.Name, @event.Properties);
        }

        /// <summary>
        /// This method will be removed after migration to TelemetryService
        /// </summary>
        [Obsolete("This method is deprecated, use TelemertyService instead")]
        public static void TrackEvent(string name, Dictionary<string, string> properties)
        {
            // An exception from one provider ends the loop, so providers after it in the list miss
            // this event.
            try
            {
                if (_providers.IsEmpty())
                {
                    return;
                }

                foreach (var provider in _providers)
                {
                    provider.TrackEvent(name, properties);
                }
            }
            catch (Exception)
            {
            }
        }

        public static void TrackError(Exception exception)
        {
            // Every provider receives null for properties.
            TrackError(exception, null);
        }

        public static void TrackError(Exception exception, Dictionary<string, string> properties)
        {
            try
            {
                if (_providers.IsEmpty())
                {
                    return;
                }

                foreach (var provider in _providers)
                {
                    provider.TrackError(exception, properties);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
