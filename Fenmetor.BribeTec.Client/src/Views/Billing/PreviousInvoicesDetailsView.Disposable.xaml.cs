/*
 * Page bound to a PreviousInvoicesDetailsViewModel; disposing it first detaches that binding and
 * then hands off to the Dispose(bool) overload.
 */
using System;

using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Client.Core.ViewModels.Billing;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Billing
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PreviousInvoicesDetailsView : Pages.BaseContentPage, IView<PreviousInvoicesDetailsViewModel>, IDisposableExtended, IDisposable
	{
		public PreviousInvoicesDetailsView()
		{
			InitializeComponent();
		}

        public void Dispose()
        {
            // Clearing the binding context first releases the bindings to the view model before
            // the remaining cleanup runs.
            this.BindingContext = null;

            this.Dispose(true);
        }
	}
}
