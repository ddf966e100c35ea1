using System.ComponentModel;

namespace Fenmetor.BribeTec.Common.Data.DeviceInfoReader
{
    /// <summary>
    /// Each platform carries a short Description code; Other covers platforms not listed.
    /// </summary>
    public enum DevicePlatform
    {
        /// <summary>
        /// AND
        /// </summary>
        [Description("AND")]
        Android,

        /// <summary>
        /// IOS
        /// </summary>
        [Description("IOS")]
        Ios,

        /// <summary>
        /// UWP
        /// </summary>
        [Description("UWP")]
        Uwp,
        /// <summary>
        /// OTH
        /// </summary>
        [Description("OTH")]
        Other
    }
}
