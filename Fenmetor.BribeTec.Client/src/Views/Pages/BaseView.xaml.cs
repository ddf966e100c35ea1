/*
 * Loads a compiled XAML layout and exposes its three named ContentView regions as read-only
 * properties for other code.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BaseView : ContentView
    {
        public BaseView()
        {
            // Creates the XAML elements and assigns the fields that the properties below return.
            this.InitializeComponent();
        }

        public ContentView Offset => this.offset;

        public ContentView ViewContent => this.viewContent;

        public ContentView ActivityIndicatorContainer => this.activityIndicatorContainer;
    }
}
