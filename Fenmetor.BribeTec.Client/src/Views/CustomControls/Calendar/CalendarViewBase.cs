using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;
using Fenmetor.BribeTec.Common.Data;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls.Calendar
{
    /// <summary>
    /// Base of the calendar grids: the date columns drawn in the background and the rows of
    /// ItemsSource laid over them in the same cell. A tap on an item runs Command with it.
    /// </summary>
    public class CalendarViewBase : Grid
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CalendarViewBase));

        public static readonly BindableProperty ColumnsProperty =
            BindableProperty.Create(nameof(Columns), typeof(List<InventoryCalendarColumn>), typeof(CalendarViewBase));

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(CalendarViewBase));

        public CalendarViewBase()
        {
            RowSpacing = 0;
            ColumnSpacing = 0;
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public List<InventoryCalendarColumn> Columns
        {
            get => (List<InventoryCalendarColumn>)GetValue(ColumnsProperty);
            set => SetValue(ColumnsProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }
    }
}
