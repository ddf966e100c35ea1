/*
 * Partial view deriving from CalendarViewBase, whose layout comes entirely from its compiled XAML
 * counterpart.
 */
using Fenmetor.BribeTec.Common.Data;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.CustomControls.Calendar
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CalendarParkingView : CalendarViewBase
    {
        public CalendarParkingView()
        {
            // Builds the XAML-defined elements, which must exist before anything uses them.
            InitializeComponent();
        }
    }
}
