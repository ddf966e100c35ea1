/*
 * One page serves both adding and editing a company: both view-model properties share
 * BindingContext, so the last one set decides which getter returns a value and which returns null.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Core.ViewModels.CompanyDetails;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views
{
    public partial class AddEditCompanyView : BaseContentPage, IView<AddCompanyViewModel>, IView<EditCompanyViewModel>
    {
        public AddEditCompanyView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            InitializeComponent();
        }

        public AddCompanyViewModel ViewModel
        {
            get => BindingContext as AddCompanyViewModel;
            set => BindingContext = value;
        }

        /// <summary>
        /// Explicit implementation, so this property is reached only through an
        /// IView&lt;EditCompanyViewModel&gt; reference.
        /// </summary>
        EditCompanyViewModel IView<EditCompanyViewModel>.ViewModel
        {
            get => BindingContext as EditCompanyViewModel;
            set => BindingContext = value;
        }
    }
}
