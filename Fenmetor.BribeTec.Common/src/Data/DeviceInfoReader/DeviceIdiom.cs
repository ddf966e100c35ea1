using System.ComponentModel;

namespace Fenmetor.BribeTec.Common.Data.DeviceInfoReader
{
    /// <summary>
    /// The Description text holds a short code per idiom, read through reflection on the attribute;
    /// keep these codes stable if they are stored or sent.
    /// </summary>
    public enum DeviceIdiom
    {
        /// <summary>
        /// PHO
        /// </summary>
        [Description("PHO")]
        Phone,

        /// <summary>
        /// TAB
        /// </summary>
        [Description("TAB")]
        Tablet,

        /// <summary>
        /// DES
        /// </summary>
        [Description("DES")]
        Desktop,

        /// <summary>
        /// TV
        /// </summary>
        [Description("TV")]
        Tv,

        /// <summary>
        /// Other
        /// </summary>
        [Description("OTH")]
        Other
    }
}
