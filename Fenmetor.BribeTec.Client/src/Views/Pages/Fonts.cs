namespace Fenmetor.BribeTec.Client.Views.Pages
{
    /// <summary>
    /// The app's font sizes for pages that take them with x:Static; the values are App.xaml's.
    /// </summary>
    public static class Fonts
    {
        /// <summary>App.xaml BaseFontSize.</summary>
        public const double StandardFontSize = 14;
    }
}
