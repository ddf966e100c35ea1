/*
 * Xamarin.Forms page that hands its view service provider to the base page, loads its compiled
 * XAML, and exposes its binding context as a typed view model.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.Billing;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Billing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParkingSelectionView : Pages.BaseContentPage, IView<ParkingSelectionViewModel>
    {
        public ParkingSelectionView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            InitializeComponent();
        }

        public ParkingSelectionViewModel ViewModel
        {
            get
            {
                // The as cast yields null when no binding context is set or it holds another type,
                // so callers should check for null.
                return BindingContext as ParkingSelectionViewModel;
            }
            set
            {
                BindingContext = value;
            }
        }
    }
}
