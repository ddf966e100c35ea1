/*
 * Hosts the amend-agreement file upload page: when a ValidatableFileUploadTemplate sends the
 * "File" message, the page tells its view model's continue command to re-check whether it can run,
 * so the command's state follows file changes.
 */
using System;
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.AmendAgreement
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AmendAgreementAddFileView : BaseContentPage, IView<AmendAgreementAddFileViewModel>
    {
        public AmendAgreementAddFileView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            InitializeComponent();

            MessagingCenter.Subscribe<CustomControls.ValidatableFileUploadTemplate>(this, "File", (_) =>
            {
                ViewModel?.ContinueCommand?.ChangeCanExecute();

            });


        }
        public AmendAgreementAddFileViewModel ViewModel
        {
            // Returns null when BindingContext holds a different type, so callers must allow for
            // null.
            get { return BindingContext as AmendAgreementAddFileViewModel; }
            set { BindingContext = value; }
        }
    }
}
