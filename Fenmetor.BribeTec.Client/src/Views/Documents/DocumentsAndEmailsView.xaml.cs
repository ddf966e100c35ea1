/*
 * Page whose binding context is its view model. While it is on screen, it listens for an
 * "UnfocusSearchBar" message from that view model and drops focus from the search entry. List taps
 * are passed to the view model's item-selected command.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Fenmetor.BribeTec.Client.Core.ViewModels.Documents;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;

namespace Fenmetor.BribeTec.Client.Views.Documents
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentsAndEmailsView : BaseContentPage, IView<DocumentsAndEmailsViewModel>
    {
        public DocumentsAndEmailsView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            InitializeComponent();
        }

        public DocumentsAndEmailsViewModel ViewModel
        {
            // Uses 'as', so this yields null when the binding context holds another type.
            get { return BindingContext as DocumentsAndEmailsViewModel; }
            set { BindingContext = value; }
        }

        protected override void OnAppearing()
        {
            MessagingCenter.Subscribe<DocumentsAndEmailsViewModel>(this, "UnfocusSearchBar", (settings) =>
            {
                SearchEntry.UnfocusTextEntry();
            });

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Pairs with the subscription in OnAppearing, so repeated appearances don't stack
            // handlers.
            MessagingCenter.Unsubscribe<DocumentsAndEmailsViewModel>(this, "UnfocusSearchBar");
            base.OnDisappearing();
        }

        void DocumentsAndEmailsList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The tapped data item itself becomes the command parameter.
            ViewModel.ItemSelectedCommand.Execute(e.Item);
        }
    }
}
