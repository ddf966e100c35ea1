/*
 * Page that lists device type choices, keeps its view model in the binding context, passes
 * back-button presses to that view model and records a tapped choice as the selected device type.
 */
using System;

using Fenmetor.BribeTec.Client.ViewModels;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views
{
    public partial class DeviceTypePickerView : BaseContentPage, IView<DeviceTypePickerViewModel>
    {
        public DeviceTypePickerView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            InitializeComponent();
        }

        public DeviceTypePickerViewModel ViewModel
        {
            // Yields null when the binding context holds anything other than this view model.
            get => BindingContext as DeviceTypePickerViewModel;
            set => BindingContext = value;
        }

        protected override bool OnBackButtonPressed()
        {
            ViewModel?.BackButtonPressedCommand?.Execute(null);

            // Returning true marks the press as handled, so the page is not popped by default.
            return true;
        }

        private void OnDeviceTypeTapped(object sender, EventArgs e)
        {
            if (e is TappedEventArgs tappedEventArgs && ViewModel != null)
            {
                // A tap parameter that is not a DeviceTypeChoice clears the selection to null.
                ViewModel.SelectedDeviceType = tappedEventArgs.Parameter as DeviceTypeChoice;
            }
        }
    }
}
