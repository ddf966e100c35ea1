/*
 * A compiled XAML content view that exposes a bindable BusyMessage string for its markup to
 * display.
 */
namespace Fenmetor.BribeTec.Client.Views.Pages
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivityIndicator : ContentView
    {
        /// <summary>
        /// Defaults to an empty string and binds one way, so a bound source sets the message and
        /// the view never writes back.
        /// </summary>
        public static readonly BindableProperty BusyMessageProperty =
            BindableProperty.Create(nameof(BusyMessage), typeof(string), typeof(BaseContentPage), string.Empty,
                BindingMode.OneWay);

        public string BusyMessage
        {
            get => (string)GetValue(BusyMessageProperty);
            set => SetValue(BusyMessageProperty, value);
        }

        public ActivityIndicator()
        {
            this.InitializeComponent();
        }
    }
}
