/*
 * Xamarin.Forms page code-behind that loads its XAML and exposes BindingContext as a typed
 * checkout view model.
 */
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Client.Core.ViewModels.BusinessLounge;
using Fenmetor.BribeTec.Client.Views.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.BusinessLounge
{
    public partial class BusinessLoungeCheckOutView : BaseContentPage, IView<BusinessLoungeCheckOutViewModel>
    {
        public BusinessLoungeCheckOutView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hides the inherited ViewModel; calls through a base-type reference reach the base member
        /// instead.
        /// </summary>
        public new BusinessLoungeCheckOutViewModel ViewModel
        {
            // Null when the binding context is unset or another type.
            get => BindingContext as BusinessLoungeCheckOutViewModel;
            set
            {
                BindingContext = value;
            }
        }
    }
}
