/*
 * Renders each filter as a chip showing its value, while removal is routed to the enclosing view's
 * RemoveFilterCommand.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.Tickets.ViewAllTickets;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Tickets;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Tickets {
    public partial class ViewAllTicketsCoreView : ContentView {
        /// <summary>
        /// Each read of this property builds a new DataTemplate.
        /// </summary>
        internal DataTemplate FilterChipTemplate => new DataTemplate(() => {
            var chip = new Chip();
            chip.SetBinding(Chip.CommandParameterProperty, ".");
            // Sourcing from this view rather than the chip's own context, which is the filter
            // item, lets the path reach the view's command.
            chip.SetBinding(Chip.RemoveCommandProperty, new Binding("BindingContext.RemoveFilterCommand", source: this));
            chip.SetBinding(Chip.TextProperty, nameof(Filter.Value));
            return chip;
        });
    }
}
