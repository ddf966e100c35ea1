/*
 * Lists seven telemetry categories, Screen through Debug, numbered 0 to 6, and all but Debug carry
 * a short Description code.
 */
using System;
using System.ComponentModel;

namespace Fenmetor.BribeTec.Common.TelemetryEvents
{
    public enum TelemetryType
    {
        [Description("SCR")]
        Screen,
        [Description("DIA")]
        Dialog,
        [Description("ACT")]
        Action,
        [Description("API")]
        ApiCall,
        [Description("ERR")]
        Error,
        [Description("INF")]
        Info,
        Debug
    }
}
