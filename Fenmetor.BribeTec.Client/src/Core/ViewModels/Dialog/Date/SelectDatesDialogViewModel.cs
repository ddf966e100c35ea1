/*
 * Holds the choice state of the select-dates dialog: three Option values for this week, last week
 * and a custom date range, plus a flag for the date pickers. FromDate and ToDate come from the
 * date-filter base class, and every property here writes through the base Set.
 */
using Fenmetor.BribeTec.Client.Api.Contracts.Interfaces;
using Fenmetor.BribeTec.Client.Core.Helpers;
using Fenmetor.BribeTec.Client.Core.Services.Navigation;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog.Alert;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Validation.Dates;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.Dialog.Date
{
	public class SelectDatesDialogViewModel : DateFilterDialogBaseViewModel
	{
		private Option _thisWeekCheckbox;
		private Option _lastWeekCheckbox;
		private Option _dateRangeCheckbox;

		private bool _isDatePickerEnabled;

		public Option ThisWeekCheckbox { get => _thisWeekCheckbox; set => Set(ref _thisWeekCheckbox, value); }
		public Option LastWeekCheckbox { get => _lastWeekCheckbox; set => Set(ref _lastWeekCheckbox, value); }
		public Option DateRangeCheckbox { get => _dateRangeCheckbox; set => Set(ref _dateRangeCheckbox, value); }

		/// <summary>
		/// The view binds this to IsEnabled on both date pickers, so false locks the From and To
		/// fields.
		/// </summary>
		public bool IsDatePickerEnabled { get => _isDatePickerEnabled; set => Set(ref _isDatePickerEnabled, value); }
	}
}
