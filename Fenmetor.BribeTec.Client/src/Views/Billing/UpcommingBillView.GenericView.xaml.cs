using Fenmetor.BribeTec.Client.Core.Reporting;
using Fenmetor.BribeTec.Client.ViewModels.Billing;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Billing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UpcommingBillView : BaseContentPage, IView<UpcommingBillViewModel>, IDisposableExtended, IDisposable
	{
        public UpcommingBillView ()
		{
			InitializeComponent ();
		}

		public UpcommingBillView(UpcommingBillViewModel viewModel, bool isTestEnvironment = false)
		{
#if DEBUG
			if (isTestEnvironment)
			{
				return;
			}
#endif

			InitializeComponent();

			SetViewModel(viewModel);
		}

        #region IView<UpcommingBillViewModel>

        public UpcommingBillViewModel ViewModel
        {
            get
            {
                return (UpcommingBillViewModel)BindingContext;
            }
        }

        protected void SetViewModel(UpcommingBillViewModel value)
        {
            BindingContext = value;
        }

        #endregion
    }

    public class UpcommingBillView<TViewModel> : UpcommingBillView
       where TViewModel : UpcommingBillViewModel
    {
        public UpcommingBillView(TViewModel viewModel)
        {
            SetViewModel(viewModel);
        }

        public new TViewModel ViewModel
        {
            get
            {
                return (TViewModel)BindingContext;
            }
        }
    }
}
