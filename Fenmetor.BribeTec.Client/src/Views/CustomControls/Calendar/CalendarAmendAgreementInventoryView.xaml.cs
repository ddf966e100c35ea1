/*
 * Calendar view deriving from CalendarViewBase whose constructor only loads its XAML markup.
 */
namespace Fenmetor.BribeTec.Client.Views.CustomControls.Calendar
{
    public partial class CalendarAmendAgreementInventoryView : CalendarViewBase
    {
        public CalendarAmendAgreementInventoryView()
        {
            InitializeComponent();
        }
    }
}
