/*
 * Decides, once the page is built, whether the booking's comment block is shown, and stores that
 * choice in the view model's IsCommentVisible flag.
 */
using Autofac;
using Fenmetor.BribeTec.Client.Core.ViewModels.Bookings;
using Fenmetor.BribeTec.Client.Core.ViewModels.BusinessLounge;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Client.Views.Shared.Popups.MessageBox;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.BusinessLounge
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BusinessLoungeBookingDetailsView : BaseContentPage, IView<BusinessLoungeBookingDetailsViewModel>
    {
        public BusinessLoungeBookingDetailsView()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so the flag is set once at construction and is not
            // recomputed here when the view model's data changes.
            UpdateCommentsBlockVisibility(ViewModel);
        }

        private static void UpdateCommentsBlockVisibility(BookingDetailsBaseViewModel viewModel)
        {
            // Any one non-empty comment field is enough, and a null Comment gives false without
            // reading its fields.
            var showComments = viewModel.Comment != null
                            && (!string.IsNullOrEmpty(viewModel.Comment.Description)
                            || !string.IsNullOrEmpty(viewModel.Comment.Guests)
                            || !string.IsNullOrEmpty(viewModel.Comment.PhoneNumber)
                            || !string.IsNullOrEmpty(viewModel.Comment.ClientName));

            // Also shows the block when the attendee, or else the owner, has a display user and is
            // inactive; if both are null, the left side is false and IsActive is never read.
            showComments |= ((viewModel.Attendee?.DisplayUser ?? viewModel.Owner?.DisplayUser) != null)
                          && !(viewModel.Attendee ?? viewModel.Owner).IsActive;

            viewModel.IsCommentVisible = showComments;
        }
    }
}
