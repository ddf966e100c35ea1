/*
 * Lets the user pick one date from a popup calendar bound to the view model's SelectedDate.
 * Setting a non-null ViewModel builds a new calendar and popup page. Tapping the selected date
 * pushes that popup. When the popup disappears, the view model's ChangeDateCommand runs if it can
 * execute. The calendar and popup are kept in fields and reused across taps until the next
 * ViewModel assignment.
 */
using System;
using System.Linq;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Views.CustomControls.Calendar;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamForms.Controls;

namespace Fenmetor.BribeTec.Client.Views.CentreCalendar
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InventoryCalendarView : BaseContentPage, IView<InventoryCalendarViewModel>
    {
        private CustomCalendar _calendar;
        private CalendarPage _calendarPage;

        public InventoryCalendarView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            InitializeComponent();
        }

        public InventoryCalendarViewModel ViewModel
        {
            get => BindingContext as InventoryCalendarViewModel;
            set
            {
                // BindingContext must be assigned before InitializeCalendar, because the calendar
                // copies BindingContext when it is created; in the other order it would bind to
                // the previous context.
                BindingContext = value;
                if (value != null)
                {
                    InitializeCalendar();
                }
            }
        }

        public static readonly BindableProperty SelectedProperty =
            BindableProperty.Create(
                "Selected", typeof(bool),
                typeof(InventoryCalendarView),
                false
            );

        public bool Selected
        {
            get => (bool)GetValue(SelectedProperty);
            set => SetValue(SelectedProperty, value);
        }

        private void InitializeCalendar()
        {
            _calendar = new CustomCalendar
            {
                MultiSelectDates = false,
                BindingContext = BindingContext,
                WeekendDays = new System.Collections.Generic.List<DayOfWeek>()
            };
            // Binds the calendar's selected date to the SelectedDate path of the shared binding
            // context, so the view model reads the picked date from there.
            _calendar.SetBinding(Calendar.SelectedDateProperty, "SelectedDate");
            _calendar.SetDynamicResource(Calendar.SelectedBackgroundColorProperty, "Primary");

            _calendarPage = new CalendarPage(_calendar);
            // Runs on every dismissal, so closing the popup without picking a new date still runs
            // ChangeDateCommand when it can execute.
            _calendarPage.Disappearing += async (s, e) =>
            {
                if (ViewModel != null && ViewModel.ChangeDateCommand.CanExecute())
                {
                    await ViewModel.ChangeDateCommand.ExecuteAsync();
                }
            };
        }

        private void SelectedDateTapped(object sender, EventArgs e)
        {
            ShowCalendar();
        }

        private void ShowCalendar()
        {
            // Covers a tap before any ViewModel was assigned; the calendar then takes whatever
            // BindingContext is current.
            if (_calendar == null || _calendarPage == null)
                InitializeCalendar();

            if (_calendarPage != null)
            {
                //never push more than one
                if (PopupNavigation.Instance.PopupStack.Contains(_calendarPage))
                    return;

                // The push is not awaited, so the tablet redraw below can run before the popup has
                // finished appearing.
                PopupNavigation.PushAsync(_calendarPage).ConfigureAwait(false);

                //hack to update the state as it doesn't seem to have any other means of forcing it
                if (Device.Idiom == TargetIdiom.Tablet)
                {
                    _calendar.ForceRedraw();
                }

            }
        }
    }
}
