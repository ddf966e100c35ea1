/*
 * Code-behind for a page bound to a DocumentDetailsViewModel: taps on attachment list items are
 * forwarded to the view model's DocumentSelectedCommand, and web view navigation to links starting
 * with "http" is sent out of the page. ViewModel is only a typed view of BindingContext, so it is
 * null until a matching model is assigned.
 */
using System;
using Fenmetor.BribeTec.Client.Core.ViewModels.Documents;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Diagnostics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Documents
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentDetailsView : BaseContentPage, IView<DocumentDetailsViewModel>
    {
        public DocumentDetailsView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            InitializeComponent();
        }

        public DocumentDetailsViewModel ViewModel
        {
            get => BindingContext as DocumentDetailsViewModel;
            set => BindingContext = value;
        }

        private void AttachmentsList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The tapped item is passed unchanged; ViewModel must already be set, or this
            // dereference throws.
            ViewModel.DocumentSelectedCommand.Execute(e.Item);
        }

        private void WebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // The "http" prefix matches both http and https links; any other scheme loads inside
            // the WebView as usual.
            if (e.Url.StartsWith("http"))
            {
                try
                {
                    var uri = new Uri(e.Url);
                    Device.OpenUri(uri);
                }
                catch (Exception exception)
                {
                    Telemetry.TrackError(exception);
                }

                // Cancelling even when opening failed keeps the WebView from ever loading the
                // external page itself.
                e.Cancel = true;
            }
        }
    }
}
