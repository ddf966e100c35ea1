/*
 * Runs a popup date filter in which the From and To picker fields each open their own calendar
 * popup. Subclasses supply both pickers and the view model. InitializePickerCommands wires each
 * picker to ShowDialog. InitializeDatePickers builds one popup per view-model date field, keyed by
 * property name. InitializeDatePickers must run before a picker fires, or ShowDialog finds no
 * entry and opens nothing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog.Date;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Client.Views.CustomControls.Calendar;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using XamForms.Controls;

namespace Fenmetor.BribeTec.Client.Views.Dialog.Date
{
	public abstract partial class DateFilterDialogBaseView : PopupPage
	{
		/// <summary>
		/// Maps a view-model property name to its calendar popup.
		/// </summary>
		private readonly Dictionary<string, CalendarPage> _calendarPickers = new Dictionary<string, CalendarPage>();

		public abstract ValidatableDatePicker FromPicker { get; }
		public abstract ValidatableDatePicker ToPicker { get; }
		public abstract DateFilterDialogBaseViewModel BaseViewModel { get; }

		protected void InitializePickerCommands()
		{
			FromPicker.PickerCommand = new AsyncCommand(ExecuteFromPickerCommandAsync);
			ToPicker.PickerCommand = new AsyncCommand(ExecuteToPickerCommandAsync);
		}

		protected void InitializeDatePickers()
		{
			// The page's current BindingContext is copied into each calendar, so it must be set
			// before this call. A null BaseViewModel gives calendars with no preselected date.
			InitializeCalendarForField(nameof(DateFilterDialogBaseViewModel.FromDate), BaseViewModel?.FromDate);
			InitializeCalendarForField(nameof(DateFilterDialogBaseViewModel.ToDate), BaseViewModel?.ToDate);
		}

		private void InitializeCalendarForField(string fieldName, DateTime? defaultDate)
		{
			var customCalendarView = new CustomCalendar()
			{
				MultiSelectDates = false,
				BindingContext = BindingContext,
				SelectedDate = defaultDate
			};

			// OneWayToSource means picking a date writes the view-model property, but later
			// view-model changes do not move the calendar.
			customCalendarView.SetBinding(Calendar.SelectedDateProperty, fieldName, BindingMode.OneWayToSource);
			customCalendarView.SetDynamicResource(Calendar.SelectedBackgroundColorProperty, "Primary");
			customCalendarView.WeekendDays = new List<DayOfWeek>();
			var calendarPickerPopup = new CalendarPage(customCalendarView)
			{
				AnimationEnabled = false
			};

			// If this runs again, the newly built popup is dropped and the first one stays in use.
			if (!_calendarPickers.ContainsKey(fieldName))
			{
				_calendarPickers.Add(fieldName, calendarPickerPopup);
			}
		}

		private async Task ShowDialog(string propertyName)
		{
			if (_calendarPickers.ContainsKey(propertyName))
			{
				var calendarPicker = _calendarPickers[propertyName];
				calendarPicker.Calendar.ClearOtherSelectedDates();
				await PopupNavigation.Instance.TryPushAsync(calendarPicker).ConfigureAwait(false);
			}
		}

		private async Task ExecuteFromPickerCommandAsync()
		{
			await ShowDialog(nameof(DateFilterDialogBaseViewModel.FromDate)).ConfigureAwait(true);
		}

		private async Task ExecuteToPickerCommandAsync()
		{
			await ShowDialog(nameof(DateFilterDialogBaseViewModel.ToDate)).ConfigureAwait(true);
		}
	}
}
