using Fenmetor.BribeTec.Common.Services;

namespace Fenmetor.BribeTec.Client.AppStart
{
    /// <summary>
    /// The culture the app formats dates and numbers with; it starts as the device's culture.
    /// </summary>
    public class CultureInfo : ICultureInfo
    {
        public System.Globalization.CultureInfo CurrentCulture { get; set; } = System.Globalization.CultureInfo.CurrentCulture;
    }
}
