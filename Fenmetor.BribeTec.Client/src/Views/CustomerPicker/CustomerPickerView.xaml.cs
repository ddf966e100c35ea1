/*
 * Page bound to a CustomerPickerViewModel through its BindingContext. While the page is shown, it
 * listens for an "UnfocusSearchBar" message from the view model and takes focus off the search
 * entry. On iOS and UWP it also binds the load-more button's visibility to HasMore.
 */
using System;

using Fenmetor.BribeTec.Client.ViewModels;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Client.Views.CustomerPicker;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;

using Autofac;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.CustomerPicker
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CustomerPickerView : BaseContentPage, IView<CustomerPickerViewModel>
	{
		public CustomerPickerView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
		{
			InitializeComponent();
		}

		#region Properties

		/// <summary>
		/// Wraps BindingContext; the getter returns null when the context is any other type.
		/// </summary>
		public CustomerPickerViewModel ViewModel
		{
			get => BindingContext as CustomerPickerViewModel;
			set => BindingContext = value;
		}

		#endregion 

		#region Overrides

		protected override void OnAppearing()
		{
			// The handler ignores its argument. The sender must be a CustomerPickerViewModel, or
			// the message is not delivered here.
			MessagingCenter.Subscribe<CustomerPickerViewModel>(this, "UnfocusSearchBar", (settings) =>
			{
				SearchEntry.UnfocusTextEntry();
			});

			base.OnAppearing();

			CustomizeShowMoreButtonAppearance();
		}

		protected override void OnDisappearing()
		{
			// Pairs with the subscribe in OnAppearing, so repeated appearances do not pile up
			// handlers for the same page.
			MessagingCenter.Unsubscribe<CustomerPickerViewModel>(this, "UnfocusSearchBar");

			base.OnDisappearing();
		}

		#endregion

		#region Methods

		private void CustomizeShowMoreButtonAppearance()
		{
            if (Device.RuntimePlatform == "iOS" || Device.RuntimePlatform == "UWP")
            {
                // On other platforms the button keeps the visibility its XAML gives it.
                LoadMoreBtn.SetBinding(IsVisibleProperty, nameof(ViewModel.HasMore));
            }
        }

		#endregion
	}
}
