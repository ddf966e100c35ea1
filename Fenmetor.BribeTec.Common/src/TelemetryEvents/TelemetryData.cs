/*
 * Collects the outcome of one measured operation and flattens it into string properties for
 * telemetry.
 */
using System;
using System.Collections.Generic;

namespace Fenmetor.BribeTec.Common.TelemetryEvents
{
    public class TelemetryData
    {
        public TelemetryData()
        {
            CustomProperties = new Dictionary<string, string>();
        }

        /// <summary>
        /// Defaults to true, so an operation counts as successful unless a caller sets it to false.
        /// </summary>
        public bool IsSuccessful { get; set; } = true;
        public string Name { get; set; }
        public string CallerMemberName { get; set; }
        public double Duration { get; set; }
        public string Message { get; set; }
        public Exception Exception { get; set; }
        public Dictionary<string, string> CustomProperties { get; set; }

        /// <summary>
        /// Fixed keys come first, then "error" when an exception is present, then the custom
        /// properties. Duration is turned into text with the current culture, so 12.5 gives "12.5"
        /// under an English culture. A custom key equal to an earlier key, such as "message", makes
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        public Dictionary<string, string> BuildProperties()
        {
            var resultProperties = new Dictionary<string, string>()
            {
                { "caller_member_name", CallerMemberName },
                { "duration", Duration.ToString() },
                { "is_successful", IsSuccessful.ToString() },
                { "message", Message }
            };

            if (Exception != null)
            {
                resultProperties.Add("error", Exception.ToString());
            }

            if (CustomProperties != null)
            {
                foreach (var customProperty in CustomProperties)
                {
                    resultProperties.Add(customProperty.Key, customProperty.Value);
                }
            }

            return resultProperties;
        }
    }
}
