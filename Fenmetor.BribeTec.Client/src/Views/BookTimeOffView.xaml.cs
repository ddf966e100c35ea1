/*
 * Code-behind for a time-off booking page. Tapping the from or to date field opens a single-date
 * calendar popup, and that calendar's selection is bound to the view model's StartDate or EndDate.
 * Setting ViewModel assigns the binding context and queues Initialize, which builds both calendars
 * and their popup pages on the main thread; OpenCalendar dereferences those fields, so it relies
 * on that having run first. Each calendar's allowed range is narrowed by the other date once that
 * date is set. Picker focus events raise flags for 400 ms, and tap handlers ignore taps while a
 * flag is set.
 */
using System;
using System.Linq;
using Rg.Plugins.Popup.Services;
using Fenmetor.BribeTec.Client.Views.CustomControls.Calendar;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Client.Views.Pages;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Common.Services;
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Client.Views
{
    public partial class BookTimeOffView : BaseContentPage, IView<BookTimeOffViewModel>
    {
        /// <summary>
        /// Set for 400 ms by Picker_Focused, and its partner below by Picker_Unfocused; written
        /// from thread-pool tasks and read on the UI thread by the picker tap handlers.
        /// </summary>
        private bool _isPickerAppearing;
        private bool _isPickerDisappearing;
        private bool _isMeasured;
        private CustomCalendar _startCalendar;
        private CalendarPage _startCalendarModal;

        private CustomCalendar _endCalendar;
        private CalendarPage _endCalendarModal;

        public BookTimeOffView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            InitializeComponent();

            // Taps on FromDatePicker open the start calendar and taps on ToDatePicker open the end
            // calendar, both through OpenCalendar.
            var tapOpenStartCalendar = new TapGestureRecognizer();
            tapOpenStartCalendar.Tapped += async (s, e) =>
            {
                await OpenCalendar(true);
            };

            var tapOpenEndCalendar = new TapGestureRecognizer();
            tapOpenEndCalendar.Tapped += async (s, e) =>
            {
                await OpenCalendar(false);
            };

            FromDatePicker.GestureRecognizers.Add(tapOpenStartCalendar);
            ToDatePicker.GestureRecognizers.Add(tapOpenEndCalendar);

            // With WhenFinished, the iOS pickers push their selected value to bindings only when
            // the picker is dismissed, not while the wheel is scrolling.
            ReasonPicker.On<iOS>().SetUpdateMode(UpdateMode.WhenFinished);
            YearPicker.On<iOS>().SetUpdateMode(UpdateMode.WhenFinished);
        }

        public BookTimeOffViewModel ViewModel
        {
            get => BindingContext as BookTimeOffViewModel;
            set
            {
                BindingContext = value;

                if (value != null)
                {
                    // Initialize posts its work back to the main thread, so this task only defers
                    // creating the calendars; until that work runs, the calendar and popup fields
                    // stay null.
                    Task.Run(() => Initialize()).ConfigureAwait(false);
                }
            }
        }

        public void OnCheckboxLabelTap(object sender, EventArgs eventArgs)
        {
            if (!AllDayCheckbox.IsFocused)
            {
                //It is required to avoid immediate checkbox value changing on tap

                AllDayCheckbox.IsEnabled = false;
                AllDayCheckbox.IsChecked = !AllDayCheckbox.IsChecked;
                AllDayCheckbox.IsEnabled = true;
            }
        }

        public void OnReasonPickerTap(object sender, EventArgs e)
        {
            // A tap is ignored if the picker already has focus, if the view model is busy, or
            // within 400 ms of a focus change; for example, a tap 200 ms after the picker closes
            // finds _isPickerDisappearing still true and does nothing.
            if (!ReasonPicker.IsFocused && !_isPickerAppearing && !_isPickerDisappearing && !BaseViewModel.IsBusy)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ReasonPicker.Focus();
                });
            }
        }

        public void OnYearPickerTap(object sender, EventArgs e)
        {
            if (!YearPicker.IsFocused && !_isPickerAppearing && !_isPickerDisappearing && !BaseViewModel.IsBusy)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    YearPicker.Focus();
                });
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Subscribing here and unsubscribing in OnDisappearing keeps the handlers from
            // stacking up when the page appears more than once; both pickers share the same
            // handlers and the same two flags.
            ReasonPicker.Focused += Picker_Focused;
            ReasonPicker.Unfocused += Picker_Unfocused;

            YearPicker.Focused += Picker_Focused;
            YearPicker.Unfocused += Picker_Unfocused;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            ReasonPicker.Focused -= Picker_Focused;
            ReasonPicker.Unfocused -= Picker_Unfocused;

            YearPicker.Focused -= Picker_Focused;
            YearPicker.Unfocused -= Picker_Unfocused;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // The flag is set on the first size allocation and never reset in this class.
            if (!_isMeasured)
            {
                _isMeasured = true;
            }
        }

        private async Task OpenCalendar(bool isStartDate)
        {
            if (isStartDate)
            {
                // Any leftover selection in the calendar is cleared before it is shown again.
                _startCalendar.SelectedDates.Clear();

                // Once an end date exists, the start calendar's maximum is bound to EndDate so
                // that it rejects a start after the end; otherwise it uses MaxDate. SetBinding
                // replaces the MaxDate binding made in CreateCalendar.
                if (ViewModel.EndDate != null)
                {
                    _startCalendar.SetBinding(CustomCalendar.MaxDateProperty, nameof(ViewModel.EndDate), BindingMode.OneWay);
                }
                else
                {
                    _startCalendar.SetBinding(CustomCalendar.MaxDateProperty, nameof(ViewModel.MaxDate), BindingMode.OneWay);
                }

                // With no start date chosen yet, the calendar opens on
                // DateOpenedInCalendarSelection; otherwise it keeps the StartDate it already has.
                if (!ViewModel.StartDate.HasValue)
                {
                    _startCalendar.StartDate = ViewModel.DateOpenedInCalendarSelection;
                }

                await DisplayCalendarPopup(_startCalendarModal);
            }
            else
            {
                _endCalendar.SelectedDates.Clear();

                // Mirror of the start case: the end calendar's minimum becomes StartDate when one
                // is set, otherwise MinDate.
                if (ViewModel.StartDate != null)
                {
                    _endCalendar.SetBinding(CustomCalendar.MinDateProperty, nameof(ViewModel.StartDate), BindingMode.OneWay);
                }
                else
                {
                    _endCalendar.SetBinding(CustomCalendar.MinDateProperty, nameof(ViewModel.MinDate), BindingMode.OneWay);
                }

                if (!ViewModel.EndDate.HasValue)
                {
                    _endCalendar.StartDate = ViewModel.DateOpenedInCalendarSelection;
                }

                await DisplayCalendarPopup(_endCalendarModal);
            }
        }

        private async Task DisplayCalendarPopup(CalendarPage modal)
        {
            // Both popups are checked whatever modal is passed, so only one calendar can be on the
            // popup stack at a time; a tap while either is showing, or while the view model is
            // busy, does nothing.
            if (!ViewModel.IsBusy && !PopupNavigation.Instance.PopupStack.Contains(_startCalendarModal) &&
                !PopupNavigation.Instance.PopupStack.Contains(_endCalendarModal))
            {
                await PopupNavigation.Instance.PushAsync(modal).ConfigureAwait(false);
            }
        }

        private void Picker_Focused(object sender, FocusEventArgs e)
        {
            // The flag becomes true only when the task starts and is cleared 400 ms later;
            // overlapping focus events each start their own delay, and the first to finish clears
            // the flag.
            Task.Run(async () =>
            {
                _isPickerAppearing = true;
                await Task.Delay(400).ConfigureAwait(false);
                _isPickerAppearing = false;
            });
        }

        private void Picker_Unfocused(object sender, FocusEventArgs e)
        {
            Task.Run(async () =>
            {
                _isPickerDisappearing = true;
                await Task.Delay(400).ConfigureAwait(false);
                _isPickerDisappearing = false;
            });
        }

        private void Initialize()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                _startCalendar = CreateCalendar();
                // The calendar's selected date is bound to StartDate, which is how a pick in the
                // popup reaches the view model.
                _startCalendar.SetBinding(CustomCalendar.SelectedDateProperty, nameof(ViewModel.StartDate));
                _startCalendarModal = new CalendarPage(_startCalendar);

                _endCalendar = CreateCalendar();
                _endCalendar.SetBinding(CustomCalendar.SelectedDateProperty, nameof(ViewModel.EndDate));
                _endCalendarModal = new CalendarPage(_endCalendar);
            });
        }

        private CustomCalendar CreateCalendar()
        {
            // Each calendar is given the page's binding context so the property-name bindings
            // below resolve against the same view model; MultiSelectDates false limits it to one
            // selected date.
            var calendar = new CustomCalendar
            {
                BindingContext = BindingContext,
                MultiSelectDates = false
            };

            calendar.SetBinding(CustomCalendar.WeekendDaysProperty, nameof(ViewModel.WeekendDays), BindingMode.OneWay);
            calendar.SetBinding(CustomCalendar.MinDateProperty, nameof(ViewModel.MinDate), BindingMode.OneWay);
            calendar.SetBinding(CustomCalendar.MaxDateProperty, nameof(ViewModel.MaxDate), BindingMode.OneWay);
            calendar.SetBinding(CustomCalendar.StartDayProperty, nameof(ViewModel.CalendarStartDay), BindingMode.OneWay);
            calendar.SetBinding(CustomCalendar.SpecialDatesProperty, nameof(ViewModel.SpecialDates), BindingMode.OneWay);

            return calendar;
        }
    }
}
