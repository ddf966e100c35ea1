using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.Pages
{
    /// <summary>
    /// The app's colours for pages that take them with x:Static; the values are App.xaml's.
    /// </summary>
    public static class Colors
    {
        /// <summary>App.xaml BackgroundColor.</summary>
        public static readonly Color AppBackground = Color.FromHex("#FFFFFF");

        /// <summary>Text and lines on AppBackground: App.xaml MainTextColor.</summary>
        public static readonly Color AppInverseBackground = Color.FromHex("#33383D");

        /// <summary>App.xaml PrimaryDefault.</summary>
        public static readonly Color PrimaryBrightColor = Color.FromHex("#1B6FA8");

        /// <summary>App.xaml Accent.</summary>
        public static readonly Color SecondaryBrightColor = Color.FromHex("#F2A33A");

        /// <summary>App.xaml MainTextColor.</summary>
        public static readonly Color TextColour = Color.FromHex("#33383D");
    }
}
