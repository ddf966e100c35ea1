/*
 * Xamarin.Forms page that stores its WorkflowViewModel in BindingContext, so reading or assigning
 * ViewModel reads or rebinds the page's data context.
 */
using Autofac;
using Fenmetor.BribeTec.Client.Core.ViewModels.ItTicketing;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;

using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.ItTicketing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorkflowView : BaseContentPage, IView<WorkflowViewModel>
    {
        public WorkflowView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            InitializeComponent();
        }

        public WorkflowViewModel ViewModel
        {
            // Returns null when BindingContext is unset or holds another type, because of the as
            // cast.
            get { return BindingContext as WorkflowViewModel; }
            set { BindingContext = value; }
        }
    }
}
