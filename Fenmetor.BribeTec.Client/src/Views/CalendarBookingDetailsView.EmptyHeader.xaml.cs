using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms.Xaml;
using System.Runtime.CompilerServices;
using Fenmetor.BribeTec.Client.Core.ViewModels;

namespace Fenmetor.BribeTec.Client.Views
{
    public partial class CalendarBookingDetailsView : BaseContentPage, IView<CalendarBookingDetailsViewModel>
    {
    }
}
