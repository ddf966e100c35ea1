/*
 * Code-behind for an invoice details page that previews, prints or renders a selected invoice held
 * as JSON in the view model, which it reads from BindingContext. The print button opens a PDF
 * display page, the preview button pushes the invoice through a billing API update and then
 * publishes it under "ShareActualSizeImage", and the print-as-image button writes files with
 * PDFGenerateManager and shows the first resulting image in PrintGrid. A PDF-generation event from
 * the view model is relayed through MessagingCenter on the main thread, after which the page
 * closes itself.
 */
using System;
using System.IO;
using Autofac;
using Newtonsoft.Json;
using Fenmetor.BribeTec.Client.Core.Managers;
using Fenmetor.BribeTec.Client.Core.ModelDTO.Billing;
using Fenmetor.BribeTec.Client.Core.ViewModels.Billing;
using Fenmetor.BribeTec.Client.Views.Controls.ComboBox;
using Fenmetor.BribeTec.Client.Views.Controls.LoyaltyCard;
using Fenmetor.BribeTec.Client.Views.Map;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Diagnostics;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Client.Core.Manager;
using static Fenmetor.BribeTec.Client.Core.Managers.BillingManager;
using Fenmetor.BribeTec.Client.Core;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Billing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PreviousInvoicesDetailsView : BaseContentPage, IView<PreviousInvoicesDetailsViewModel>, IDisposableExtended, IDisposable
    {
        public PreviousInvoicesDetailsViewModel ViewModel => BindingContext as PreviousInvoicesDetailsViewModel;

        /// <summary>
        /// Because the class lists IDisposable itself, interface calls map to this method rather
        /// than the hidden base Dispose; it detaches the handler attached in the constructor.
        /// </summary>
        public new void Dispose()
        {
            ViewModel.ModulePDFGenerateMessage -= ModulePDFGenerateMessage_MessageReceived;
        }

        public PreviousInvoicesDetailsView()
        {
            InitializeComponent();
            BindingContextChanged += PreviousInvoicesDetailsView_BindingContextChanged;
            // The handler is attached only if a binding context already exists here; the
            // BindingContextChanged handler below is empty, so a context set later gets no
            // subscription from this page.
            if (ViewModel != null)
            {
                ViewModel.ModulePDFGenerateMessage += ModulePDFGenerateMessage_MessageReceived;
            }
        }

        private void ModulePDFGenerateMessage_MessageReceived(object sender, BillingManager.ModulePdfGenerateMessageEventArgs e)
        {
            try
            {
                // The returned task is not awaited, so the surrounding catch sees only exceptions
                // raised while scheduling, not ones thrown inside the lambda.
                Device.InvokeOnMainThreadAsync(() =>
                {
                    switch (e.Status)
                    {
                        case ModulePDFGenerateResponseType.Success:
                            // The "as" cast passes null in the tuple when ResultData is not a
                            // DocumentToBeAttached.
                            MessagingCenter.Send(this, MessagingCenterSubscription.Celebration.DocumentGenerateMessage, new Tuple<DocumentToBeAttached, string>(e.ResultData as DocumentToBeAttached, e.FileName));
                            break;
                        case ModulePDFGenerateResponseType.Failure:
                            break;
                        default:
                            break;
                    }
                    // Runs after every status, so the page closes on failure as well as on
                    // success.
                    ViewModel.Close();

                });
            }
            catch { }
        }

        private void FormsGestureRecognizer_Btn_Next_Clicked(object sender, EventArgs e)
        {
            if(ViewModel == null)
                return;

            ViewModel.Close();
        }

        private void FormsGestureRecognizer_Exit_Clicked(object sender, EventArgs e)
        {
            if(ViewModel == null)
                return;

            ViewModel.Close();
        }

        private void PreviousInvoicesDetailsView_BindingContextChanged(object sender, EventArgs e)
        {
        }

        async void OnPrintClicked(Object sender, EventArgs args)
        {
            // Navigation happens only for non-empty output, but the filter below is hidden in
            // either case.
            if (ViewModel.SelectedInvoiceOutput != null && ViewModel.SelectedInvoiceOutput.Length > 0)
            {
                await NavigationService.NavigateToPDFDispalyPage(ViewModel.SelectedInvoiceOutput, ViewModel.SelectedInvoiceFileName);
            }

            HomeButtonDismissFilter.IsVisible = false;
        }

        async void OnPreviewAsImageClicked(Object sender, EventArgs args)
        {
            try
            {
                // Continues only when the stored invoice JSON has at least one non-whitespace
                // character.
                if (!string.IsNullOrEmpty(ViewModel.SelectedInvoiceOutput) && !string.IsNullOrWhiteSpace(ViewModel.SelectedInvoiceOutput))
                {
                    PreviewInvoiceDTO invoiceDTOs = JsonConvert.DeserializeObject<PreviewInvoiceDTO>(ViewModel.SelectedInvoiceOutput);

                    var app = Application.Current as MainApp;
                    // The token is renewed before the billing API call further down.
                    await app.RenewTokenIfNeeded();

                    // Stays empty when deserialization yields null, which skips the update block
                    // below.
                    string _request = string.Empty;
                    if (invoiceDTOs != null)
                    {
                        if (invoiceDTOs.PerformaInvoiceSettings != null)
                        {
                            // Copies the view model's flag into the request so the server-side
                            // recalculation sees it.
                            invoiceDTOs.PerformaInvoiceSettings.IsDependentSpecialOfferPlan = this.ViewModel.SelectedInvoiceIsDependentSpecialOfferPlan;
                        }
                        _request = Newtonsoft.Json.JsonConvert.SerializeObject(invoiceDTOs);
                    }

                    if(!string.IsNullOrEmpty(_request))
                    {
                        DependencyService.Get<IFeedback>().ShowLoadingIndicatior("Differents are found between invoice created and configurator selection. Invoice is getting updated with Real Time Billing calculation.");
                        try
                        {
                            var _billingApiManager = AppContainer.Container.Resolve<IBillingApiManager>();
                            // On success the updated invoice replaces both the stored JSON and the
                            // local object; on an exception the error is logged and the locally
                            // deserialized invoice is used as is.
                            var _invoiceUpdateDTO = await _billingApiManager.UpdateGeneratedInvoice(_request);
                            if (_invoiceUpdateDTO != null)
                            {
                                ViewModel.SelectedInvoiceOutput = JsonConvert.SerializeObject(_invoiceUpdateDTO.PerformaInvoiceDTO);
                                ViewModel.SelectedInvoiceIsDependentSpecialOfferPlan = _invoiceUpdateDTO.PerformaInvoiceDTO.PerformaInvoiceSettings.IsDependentSpecialOfferPlan;
                                invoiceDTOs = _invoiceUpdateDTO.PerformaInvoiceDTO;
                            }
                        }
                        catch(Exception ex)
                        {
                            Logger.Error(ex);
                        }
                        finally
                        {
                            // Runs in finally so the indicator is hidden whether the update
                            // succeeds or throws.
                            DependencyService.Get<IFeedback>().HideLoadingIndicatior();
                        }
                    }
                    ViewModel.InvoiceDtos = invoiceDTOs;
                    // With a null invoice this line throws, and the outer catch shows the message
                    // as an alert.
                    ViewModel.InvoiceDtos.PerformaInvoiceSettings.IsPDFPreview = true;
                    // The invoice object is itself the MessagingCenter sender, so subscribers must
                    // register for PreviewInvoiceDTO with this message name.
                    MessagingCenter.Send(invoiceDTOs, "ShareActualSizeImage");

                }
            }
            catch (Exception ex)
            {
                HomeButtonDismissFilter.IsVisible = false;
                await AlertService.ShowAsyncErrorMessage(ex.Message);
                Logger.Error(ex);
            }

        }

        async void OnPrintAsImageClicked(Object sender, EventArgs args)
        {
            try
            {
            if (!string.IsNullOrEmpty(ViewModel.SelectedInvoiceOutput) && !string.IsNullOrWhiteSpace(ViewModel.SelectedInvoiceOutput))
            {
                PreviewInvoiceDTO invoiceDTOs = JsonConvert.DeserializeObject<PreviewInvoiceDTO>(ViewModel.SelectedInvoiceOutput);
                if (invoiceDTOs != null)
                {
                    invoiceDTOs.PerformaInvoiceSettings.IsDependentSpecialOfferPlan = this.ViewModel.SelectedInvoiceIsDependentSpecialOfferPlan;
                }
                ViewModel.InvoiceDtos = invoiceDTOs;

                var _bero = new PDFGenerateManager();
                // The false argument and the stored file name are passed through unchanged; the
                // results are read afterwards from static members of PDFGenerateManager.
                await _bero.WriteFilesToTempAsync(invoiceDTOs, false, this.ViewModel.SelectedInvoiceFileName);

                // Takes the file name from the static name member after writing completes,
                // replacing the previous value.
                ViewModel.SelectedInvoiceFileName = PDFGenerateManager.name;

                // Renders only the first document with an image file name, resolved against the
                // app cache directory, then stops.
                foreach (DocumentDetailDTO docdto in PDFGenerateManager.Documents)
                {
                    if (!string.IsNullOrEmpty(docdto.Image))
                    {
                        RenderImageGrid(Path.Combine(FileSystem.CacheDirectory, docdto.Image));
                        PrintGrid.IsVisible = true;
                        break;
                    }
                }
            }
            }
            catch (Exception ex)
            {
                HomeButtonDismissFilter.IsVisible = false;
                await AlertService.ShowAsyncErrorMessage(ex.Message);
                Logger.Error(ex);
            }
        }
        /// <summary>
        /// Contains no await, so it runs to completion synchronously when called.
        /// </summary>
        async private void RenderImageGrid(string imagepath)
        {
            var _image = new Image
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            // The string converts implicitly to an image source; here it is a local file path.
            _image.Source = imagepath;
            // AspectFill fills the area and may crop the image edges to keep its proportions.
            _image.Aspect = Aspect.AspectFill;
            _image.HorizontalOptions = LayoutOptions.CenterAndExpand;
            _image.VerticalOptions = LayoutOptions.CenterAndExpand;
            // Each call adds another image to PrintGrid; existing children are not removed.
            PrintGrid.Children.Add(_image);

            // Set the layout options for full screen
            PrintGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
            PrintGrid.VerticalOptions = LayoutOptions.FillAndExpand;
        }
    }
}
