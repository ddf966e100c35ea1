/*
 * Content page whose title comes from app resources and whose binding context is exposed as a
 * typed view model through IView.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;

namespace Fenmetor.BribeTec.Client.Views
{
    public partial class MyStatusView : BaseContentPage, IView<MyStatusViewModel>
    {
        public MyStatusView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            InitializeComponent();
            // Assigned after InitializeComponent, so it overrides any title the XAML sets.
            Title = AppResources.MyStatus;
        }

        public MyStatusViewModel ViewModel
        {
            // Returns null when the binding context is unset or holds another type, since the
            // setter stores any value unchecked.
            get => BindingContext as MyStatusViewModel;
            set => BindingContext = value;
        }
    }
}
