/*
 * Builds the chip template for filter items: each chip shows its item's Value and removes that
 * item through the page view model's command.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views
{
    public partial class BookingSelectionView : BaseContentPage, IView<BookingSelectionViewModel>
    {
        private DataTemplate FilterChipTemplate => new DataTemplate(() =>
        {
            var chip = new Chip();
            chip.SetBinding(Chip.CommandParameterProperty, new Binding("."));
            // The chip's context is the filter item, so the command is reached through the page's
            // BindingContext, with the item as parameter.
            chip.SetBinding(Chip.RemoveCommandProperty, new Binding("BindingContext.RemoveFilterCommand", source: this));
            chip.SetBinding(Chip.TextProperty, new Binding("Value"));
            return chip;
        });
    }
}
