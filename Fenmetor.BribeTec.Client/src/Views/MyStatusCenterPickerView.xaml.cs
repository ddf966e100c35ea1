/*
 * Page that hosts the centre picker and binds it to a MyStatusCenterPickerViewModel. While the
 * page is visible, it listens for an "UnfocusSearchBar" message from that view model and takes
 * focus off the picker's search entry.
 */
using System.CodeDom.Compiler;
using Xamarin.Forms.Xaml;

using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms;
using Fenmetor.BribeTec.Client.Core.Utils;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Common;

namespace Fenmetor.BribeTec.Client.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyStatusCentrePickerView : BaseContentPage, IView<MyStatusCenterPickerViewModel>
    {
        public MyStatusCentrePickerView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            InitializeComponent();
        }

        public MyStatusCenterPickerViewModel ViewModel
        {
            // Yields null when BindingContext is unset or holds another type.
            get { return BindingContext as MyStatusCenterPickerViewModel; }
            set { BindingContext = value; }
        }

        protected override void OnAppearing()
        {
            // The sender must publish under this exact name and type to reach the handler.
            MessagingCenter.Subscribe<MyStatusCenterPickerViewModel>(this, "UnfocusSearchBar", (settings) =>
            {
                CentrePickerControl.SearchEntryControl.UnfocusTextEntry();                
            });
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Pairs with the subscription in OnAppearing, so a hidden page stops reacting and the
            // next appearance does not stack a second handler.
            MessagingCenter.Unsubscribe<MyStatusCenterPickerViewModel>(this, "UnfocusSearchBar");
            base.OnDisappearing();
        }
    }
}
