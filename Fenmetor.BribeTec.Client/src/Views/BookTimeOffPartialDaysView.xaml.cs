/*
 * Code-behind for a Xamarin.Forms page whose ViewModel property keeps its view model in
 * BindingContext, so XAML bindings and code read the same object.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views
{
    public partial class BookTimeOffPartialDaysView : Fenmetor.BribeTec.Client.Views.Pages.BaseContentPage, IView<BookTimeOffPartialDaysViewModel>
    {
        public BookTimeOffPartialDaysView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {

            InitializeComponent();
        }

        public BookTimeOffPartialDaysViewModel ViewModel
        {
            // Returns null when BindingContext is unset or holds another type, because the as cast
            // does not throw.
            get { return BindingContext as BookTimeOffPartialDaysViewModel; }
            set { BindingContext = value; }

        }

    }
}
