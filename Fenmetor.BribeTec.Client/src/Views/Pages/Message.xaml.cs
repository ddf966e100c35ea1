/*
 * A compiled XAML view showing a message, optionally supplied to the constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Message : ContentView
    {
        public Message()
        {
            InitializeComponent();
        }

        public Message(string message)
        {
            InitializeComponent();

            // Must follow InitializeComponent, which creates messageText.
            messageText.Text = message;
        }
    }
}
