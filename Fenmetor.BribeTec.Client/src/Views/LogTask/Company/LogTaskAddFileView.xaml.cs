/*
 * Code-behind for a page bound to LogTaskAddFileViewModel that re-checks whether the continue
 * command can run whenever a file upload control sends a "File" message.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.LogTask.Company;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.LogTask.Company
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogTaskAddFileView : BaseContentPage, IView<LogTaskAddFileViewModel>
    {
        public LogTaskAddFileView(Fenmetor.BribeTec.Common.Services.IBaseViewServiceProvider baseViewServiceProvider) : base(
            baseViewServiceProvider)
        {
            this.InitializeComponent();

            // Only messages sent by a ValidatableFileUploadTemplate reach this handler.
            MessagingCenter.Subscribe(this, "File", (ValidatableFileUploadTemplate sender) =>
            {
                this.ViewModel?.ContinueCommand?.ChangeCanExecute();
            });
        }

        public LogTaskAddFileViewModel ViewModel
        {
            set => BindingContext = value;
            // Yields null when the binding context is unset or another type, which the handler
            // tolerates.
            get => BindingContext as LogTaskAddFileViewModel;
        }
    }
}
