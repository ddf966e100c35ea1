/*
 * Builds the item template that shows each applied filter as a removable chip whose remove action
 * calls a command on the calendar's root view context.
 */
using Xamarin.Forms;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common.Data;

namespace Fenmetor.BribeTec.Client.Views.CentreCalendar
{
    public partial class InventoryCalendarView : BaseContentPage, IView<InventoryCalendarViewModel>, IDisposableExtended
    {
        private DataTemplate CreateAppliedFilterTemplate()
        {
            return new DataTemplate(() =>
            {
                var chip = new Chip { AutomationId = "RemoveFilter" };
                // The bound item itself becomes the command parameter, so the remove command
                // receives the filter object.
                chip.SetBinding(Chip.CommandParameterProperty, new Binding("."));
                // Inside the template the binding context is the item, so the command is read
                // through the root view instead.
                chip.SetBinding(Chip.RemoveCommandProperty, new Binding("BindingContext.RemoveFilterCommand", source: InventoryCalendarRootView));
                chip.SetBinding(Chip.TextProperty, new Binding(nameof(Option.Name)));
                return chip;
            });
        }
    }
}
