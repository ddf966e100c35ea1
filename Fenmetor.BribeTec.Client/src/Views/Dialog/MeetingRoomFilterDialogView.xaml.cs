/*
 * Xamarin.Forms dialog page that exposes its BindingContext as a typed view model via IDialogView.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Dialog {

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeetingRoomFilterDialogView : ContentPage, IDialogView<MeetingRoomFilterDialogViewModel> {

        public MeetingRoomFilterDialogView() {
            InitializeComponent();
        }

        public MeetingRoomFilterDialogViewModel ViewModel
        {
            // The `as` cast yields null when BindingContext is unset or holds another type.
            get => BindingContext as MeetingRoomFilterDialogViewModel;
            set => BindingContext = value;
        }
    }
}
