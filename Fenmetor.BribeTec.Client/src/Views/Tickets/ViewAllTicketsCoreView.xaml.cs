/*
 * Code-behind for a XAML-defined content view that has no logic of its own and only builds its
 * markup when constructed.
 */
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Client.ViewModels;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Client.Views.Tickets;
using Fenmetor.BribeTec.Common.Extensions;
using Fenmetor.BribeTec.Diagnostics;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Tickets
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewAllTicketsCoreView : ContentView
    {
        public ViewAllTicketsCoreView()
        {
            // Builds the view from its XAML, which the XamlCompilation attribute compiles at build
            // time rather than parsing at run time.
            InitializeComponent();
        }
    }
}
