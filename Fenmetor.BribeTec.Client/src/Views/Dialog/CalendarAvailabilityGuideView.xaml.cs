/*
 * Dialog page code-behind that loads its compiled XAML on construction and keeps its typed view
 * model in BindingContext, so XAML bindings resolve against it.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Dialog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalendarAvailabilityGuideView : ContentPage, IDialogView<CalendarAvailabilityGuideViewModel>
    {
        public CalendarAvailabilityGuideView()
        {
            InitializeComponent();
        }

        public CalendarAvailabilityGuideViewModel ViewModel
        {
            // Yields null while BindingContext is unset or holds another type.
            get => BindingContext as CalendarAvailabilityGuideViewModel;
            set => BindingContext = value;
        }
    }
}
