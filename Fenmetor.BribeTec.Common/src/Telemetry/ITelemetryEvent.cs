/*
 * A named telemetry event carrying string key-value properties.
 */
using System.Collections.Generic;

namespace Fenmetor.BribeTec.Common.Telemetry
{
    public interface ITelemetryEvent
    {
        string Name { get; }
        Dictionary<string, string> Properties { get; }
    }    
}
