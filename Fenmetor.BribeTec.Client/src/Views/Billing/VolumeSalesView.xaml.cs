/*
 * A view that inherits AddOneOffBillingView and exposes its binding context as a
 * VolumeSalesViewModel.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.Billing;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;

namespace Fenmetor.BribeTec.Client.Views.Billing
{
    public class VolumeSalesView : AddOneOffBillingView, IView<VolumeSalesViewModel>
    {
        public VolumeSalesView(IBaseViewServiceProvider baseViewServiceProvider) 
            : base(baseViewServiceProvider)
        {
        }

        /// <summary>
        /// Hides the base property; the getter uses an as cast, so it returns null when
        /// BindingContext holds any other type.
        /// </summary>
        public new VolumeSalesViewModel ViewModel { get => BindingContext as VolumeSalesViewModel; set => BindingContext = value; }
    }
}
