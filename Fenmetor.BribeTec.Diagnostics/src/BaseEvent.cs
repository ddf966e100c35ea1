using Fenmetor.BribeTec.Common.Telemetry;
using System.Collections.Generic;

namespace Fenmetor.BribeTec.Diagnostics.Events
{
    /// <summary>
    /// Base for named events that carry a flat string-to-string property map; the map starts empty
    /// so callers can add without a null check.
    /// </summary>
    public abstract class BaseEvent : ITelemetryEvent
    {
        protected BaseEvent()
        {
            Properties = new Dictionary<string, string>();
        }

        /// <summary>
        /// Chains to the parameterless constructor so Properties is created before the name is set.
        /// </summary>
        protected BaseEvent(string eventName) : this()
        {
            Name = eventName;
        }

        /// <summary>
        /// Name of the event.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// A collection of named string values which are related to the event to trigger.
        /// </summary>
        public virtual Dictionary<string, string> Properties { get; set; }
    }
}
