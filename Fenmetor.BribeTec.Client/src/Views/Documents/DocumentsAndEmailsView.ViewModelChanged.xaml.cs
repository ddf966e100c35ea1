/*
 * Sets the page header title from the resource strings, a fixed header key and an empty error
 * message on the view model whenever it changes.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.Documents;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data.Service;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Documents
{
    /// <summary>
    /// Представление Списка документов
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentsAndEmailsView : BaseContentPage, IView<DocumentsAndEmailsViewModel>
    {
        protected override void OnViewModelChanged()
        {
            // A null view model is skipped, so nothing is written.
            if (ViewModel != null)
            {
                ViewModel.Header = Strings.DocumentsAndEmails;
                // Unlike the title, this key is a literal.
                ViewModel.HeaderId = "DocumentsAndEmails"; 
                // Null clears any earlier error message.
                ViewModel.ErrorMessage = null;
            }
        }
    }
}
