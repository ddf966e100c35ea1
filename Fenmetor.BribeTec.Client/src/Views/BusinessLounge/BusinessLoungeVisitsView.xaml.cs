/*
 * Code-behind for a Xamarin.Forms page listing business lounge visits, exposing its binding
 * context as a typed view model and passing tapped items to that view model's selection command.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.BusinessLounge;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.BusinessLounge
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BusinessLoungeVisitsView : BaseContentPage, IView<BusinessLoungeVisitsViewModel>
    {

        public BusinessLoungeVisitsView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            this.InitializeComponent();
        }

        public BusinessLoungeVisitsViewModel ViewModel
        {
            // The as cast yields null when the context holds another type, rather than throwing.
            get { return BindingContext as BusinessLoungeVisitsViewModel; }
            set { BindingContext = value; }
        }

        void BusinessLoungeVisits_ItemTapped(System.Object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            // The tapped data item itself becomes the command parameter.
            ViewModel.SelectBusinessLoungeVisitCommand.Execute(e.Item);   
        }
    }
}
