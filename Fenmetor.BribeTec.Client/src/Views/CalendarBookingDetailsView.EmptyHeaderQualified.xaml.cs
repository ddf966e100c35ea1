using Fenmetor.BribeTec.Client.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views
{
    public partial class CalendarBookingDetailsView : Pages.BaseContentPage, Fenmetor.BribeTec.Common.IView<CalendarBookingDetailsViewModel>
    {
    }
}
