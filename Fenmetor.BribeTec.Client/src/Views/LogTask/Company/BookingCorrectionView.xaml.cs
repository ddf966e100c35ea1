/*
 * A Xamarin.Forms page that builds its XAML layout on construction and keeps its view model in
 * BindingContext, so the XAML bindings read from it.
 */
namespace Fenmetor.BribeTec.Client.Views.LogTask.Company
{
    using Fenmetor.BribeTec.Client.Core.ViewModels.LogTask.Company;
    using Fenmetor.BribeTec.Client.Views.Pages;
    using Fenmetor.BribeTec.Common;
    using Fenmetor.BribeTec.Common.Services;
    using Xamarin.Forms.Xaml;

    public partial class BookingCorrectionView : BaseContentPage, IView<BookingCorrectionViewModel>
    {
        public BookingCorrectionView(IBaseViewServiceProvider baseViewServiceProvider)
            : base(baseViewServiceProvider)
        {
            // Loads the XAML markup; the named controls are not set until this runs.
            this.InitializeComponent();
        }

        #region IView<TViewModel> Implementation: BookingCorrectionViewModel

        public BookingCorrectionViewModel ViewModel
        {
            get
            {
                // The "as" cast gives null instead of throwing when the context is unset or
                // another type.
                return this.BindingContext as BookingCorrectionViewModel;
            }

            set
            {
                this.BindingContext = value;
            }
        }

        #endregion
    }
}
