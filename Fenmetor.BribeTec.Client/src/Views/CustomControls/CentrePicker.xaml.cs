/*
 * Content view that loads its compiled XAML layout on construction and exposes its search entry
 * through a settable property.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CentrePicker : ContentView
    {
        public SearchEntry SearchEntryControl { get; set; }

        public CentrePicker()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which assigns the XAML-named element; read earlier,
            // it would still be null.
            this.SearchEntryControl = this.SearchEntry;
        }
    }
}
