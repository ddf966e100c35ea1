/*
 * A page whose constructor passes the view services to the base page, builds the compiled XAML and
 * sets a localized title; its view model is stored only as the binding context.
 */
using Autofac;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyActivityView : BaseContentPage, IView<MyActivityViewModel>
    {
        public MyActivityView(IBaseViewServiceProvider baseViewServiceProvider)
            : base(baseViewServiceProvider)
        {
            InitializeComponent();
            Title = AppResources.MyActivity;
        }

        public MyActivityViewModel ViewModel
        {
            // Because of the as cast, this returns null when no context is set or the context is
            // some other type.
            get => BindingContext as MyActivityViewModel;
            set => BindingContext = value;
        }
    }
}
