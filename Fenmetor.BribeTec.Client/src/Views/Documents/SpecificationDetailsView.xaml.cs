/*
 * Code-behind for a specification page: attachment taps go to the view model's
 * DocumentSelectedCommand, and each binding context change wires the three segmented buttons to
 * the view model's navigation commands. Commands are rebound every time, so a new view model
 * replaces the previous one's commands.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.Documents;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Diagnostics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Documents
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SpecificationDetailsView : BaseContentPage, IView<SpecificationDetailsViewModel>
    {
        public SpecificationDetailsView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            InitializeComponent();
        }

        public SpecificationDetailsViewModel ViewModel
        {
            get => BindingContext as SpecificationDetailsViewModel;
            set => BindingContext = value;
        }

        void AttachmentsList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ViewModel.DocumentSelectedCommand.Execute(e.Item);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The `as` cast yields null for a cleared context or one of another type, so wiring is
            // skipped then.
            if (ViewModel is null) return;

            // Indices 0, 1 and 2 tie button positions to airflow, hardware BOM and software BOM;
            // reordering the buttons needs matching indices here.
            SegmentedButtons.SetButtonCommand(0, ViewModel.NavigateToAirflowCalculationCommand);
            SegmentedButtons.SetButtonCommand(1, ViewModel.NavigateToHardwareBomBreakdownCommand);
            SegmentedButtons.SetButtonCommand(2, ViewModel.NavigateToSoftwareBomBreakdownCommand);
        }
    }
}
