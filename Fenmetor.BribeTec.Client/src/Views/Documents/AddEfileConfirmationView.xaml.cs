/*
 * Code-behind for a compiled Xamarin.Forms XAML page whose ViewModel property reads and writes its
 * BindingContext as an AddEfileConfirmationViewModel.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.AddEfile;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Documents
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddEfileConfirmationView : BaseContentPage, IView<AddEfileConfirmationViewModel>
    {
        public AddEfileConfirmationView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            InitializeComponent();
        }

        public AddEfileConfirmationViewModel ViewModel
        {
            // Yields null, rather than throwing, when BindingContext is unset or holds another
            // type, because of the as cast.
            get => BindingContext as AddEfileConfirmationViewModel;
            set => BindingContext = value;
        }
    }
}
