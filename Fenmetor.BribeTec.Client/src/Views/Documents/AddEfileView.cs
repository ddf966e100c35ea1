/*
 * Page bound to an AddEfileDocumentViewModel through BindingContext, which re-checks whether the
 * model's ContinueCommand can run each time an upload template publishes "File".
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.AddEfile;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Fenmetor.BribeTec.Client.Views.Pages;

namespace Fenmetor.BribeTec.Client.Views.Documents
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddEfileView : BaseContentPage, IView<AddEfileDocumentViewModel>
    {
		public AddEfileView (Fenmetor.BribeTec.Common.Services.IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
		{
			InitializeComponent ();

            // A null source accepts messages from any ValidatableFileUploadTemplate; the null
            // checks make a message a no-op until a view model with a command is bound.
            MessagingCenter.Subscribe<ValidatableFileUploadTemplate>(this, "File", _ =>
            {
                this.ViewModel?.ContinueCommand?.ChangeCanExecute();
            }, null);
        }

        public AddEfileDocumentViewModel ViewModel
        {
            // Yields null, not an exception, when BindingContext is unset or another type.
            get => BindingContext as AddEfileDocumentViewModel;
            set => BindingContext = value;
        }
    }
}
