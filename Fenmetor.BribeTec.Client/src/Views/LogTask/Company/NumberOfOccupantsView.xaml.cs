/*
 * Page for the number-of-occupants log task; it exposes its binding context as the typed view
 * model and opens a dialog from the effective-date picker's command on the UI thread.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.LogTask.Company;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.LogTask.Company
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NumberOfOccupantsView : BaseContentPage, IView<NumberOfOccupantsViewModel>, IDisposableExtended
    {
        public NumberOfOccupantsView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            // Must run first, because EffectiveDatePicker is created by the compiled XAML.
            InitializeComponent();

            EffectiveDatePicker.PickerCommand = new Command(async () => await ShowDatePickerDialog().ConfigureAwait(false));
        }

        public NumberOfOccupantsViewModel ViewModel
        {
            // Yields null when the binding context is unset or of another type.
            get => BindingContext as NumberOfOccupantsViewModel;
            set => BindingContext = value;
        }

        private async System.Threading.Tasks.Task ShowDatePickerDialog()
        {
            // Queues the dialog on the main thread and returns at once, without waiting for the
            // dialog to close.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await ShowDialog("EffectiveDate.Value").ConfigureAwait(true);
            });
        }
    }
}
