/*
 * A page whose binding context is the add-file view model; whenever a file upload template sends
 * the "File" message, it re-checks whether the model's continue command can run.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.ExpenseInquiry;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.ExpenseInquiry
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddFileView : BaseContentPage, IView<AddFileDocumentViewModel>
    {
        public AddFileView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            InitializeComponent();
            
            // The page itself is the subscriber, and the message may come from any upload template
            // instance.
            MessagingCenter.Subscribe<ValidatableFileUploadTemplate>(this, "File", (sender) =>
            {
                // Null-conditionals skip the refresh when the binding context is not this view
                // model or the command is unset.
                ViewModel?.ContinueCommand?.ChangeCanExecute();
            });
        }

        public AddFileDocumentViewModel ViewModel
        {
            get => BindingContext as AddFileDocumentViewModel;
            set => BindingContext = value;
        }
    }
}
