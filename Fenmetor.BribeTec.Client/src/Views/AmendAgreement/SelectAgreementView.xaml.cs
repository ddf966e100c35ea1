/*
 * A compiled XAML Xamarin.Forms page whose typed ViewModel property simply reads and writes the
 * page's BindingContext, so assigning a view model sets the data source for every binding in the
 * markup.
 */
using Autofac;
using Fenmetor.BribeTec.Client.Converters;
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.AmendAgreement
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectAgreementView : BaseContentPage, IView<SelectAgreementViewModel>
    {
        public SelectAgreementView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            InitializeComponent();
        }

        public SelectAgreementViewModel ViewModel
        {
            get
            {
                // The as cast returns null when nothing is bound yet or the BindingContext holds
                // another type, rather than throwing.
                return BindingContext as SelectAgreementViewModel;
            }
            set
            {
                BindingContext = value;
            }
        }
    }
}
