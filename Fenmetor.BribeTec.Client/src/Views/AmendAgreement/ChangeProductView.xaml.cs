/*
 * A Xamarin.Forms page whose two date pickers call ShowDialog with a path to the view model's
 * start or end date, and whose ViewModel property wraps the binding context.
 */
using Xamarin.Forms.Xaml;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement;
using Xamarin.Forms;
using Fenmetor.BribeTec.Client.Views.Pages;
using System;

namespace Fenmetor.BribeTec.Client.Views.AmendAgreement
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangeProductView : BaseContentPage, Common.IView<ChangeProductViewModel>
    {
        public ChangeProductView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            InitializeComponent();

            // nameof builds the path "StartDate.Value", which follows renamed properties; the call
            // is queued onto the main thread.
            StartDatePicker.PickerCommand = new Command(() => Device.BeginInvokeOnMainThread(async () => await ShowDialog($"{nameof(ViewModel.StartDate)}.{nameof(ViewModel.StartDate.Value)}").ConfigureAwait(true)));
            EndDatePicker.PickerCommand = new Command(() => Device.BeginInvokeOnMainThread(async () => await ShowDialog($"{nameof(ViewModel.EndDate)}.{nameof(ViewModel.EndDate.Value)}").ConfigureAwait(true)));
        }

        /// <summary>
        /// The as cast yields null when the binding context is not a ChangeProductViewModel.
        /// </summary>
        public ChangeProductViewModel ViewModel { get => BindingContext as ChangeProductViewModel; set => BindingContext = value; }
    }
}
