/*
 * Adds to the recurring-billing view a method that awaits ShowDialog with the "EndDate.Value"
 * string.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.Billing;
using Fenmetor.BribeTec.Common;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Billing
{
    public partial class AddRecurringBillingView : IView<RecurringBillingViewModel>
    {
        private async void ShowEndDateDialog()
        {
            // ConfigureAwait(true) resumes on the captured context, normally the UI thread, after
            // the dialog finishes.
            await ShowDialog("EndDate.Value").ConfigureAwait(true);
        }
    }
}
