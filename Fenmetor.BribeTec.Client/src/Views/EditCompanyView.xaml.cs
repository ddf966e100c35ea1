/*
 * Code-behind for a page that serves both the add-company and edit-company view models. The
 * constructor builds the XAML layout and then runs Init, and Dispose later resets the page's look
 * and drops its content.
 */
using System;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Core.ViewModels.CompanyDetails;
using Fenmetor.BribeTec.Client.Models;
using Fenmetor.BribeTec.Client.Resources.Abbreviations;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Client.Utilities;
using Fenmetor.BribeTec.Client.Utilities.Extensions;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Fenmetor.BribeTec.Client.Utilities.Device;

namespace Fenmetor.BribeTec.Client.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddEditCompanyView : BaseContentPage, IView<AddCompanyViewModel>, IDisposableExtended, IDisposable, IView<EditCompanyViewModel>
    {
	    public AddEditCompanyView()
	    {
	        // The XAML-declared elements are built here, before Init runs.
	        InitializeComponent();

            Init();
        }

        public virtual void Dispose()
        {
            // The teardown is handed to Device.InvokeOnMainThreadAsync and not awaited, so Dispose
            // can return before these steps run.
            Device.InvokeOnMainThreadAsync(() =>
            {
                BackgroundColor = Color.Transparent;
                Padding = new Thickness(0.0, 20.0, 0.0, 0.0);
                Content = null;
                // The null-conditional call skips disposal when SegmentedButtonGroup was never
                // set.
                SegmentedButtonGroup?.Dispose();
            });
        }
    }
}
