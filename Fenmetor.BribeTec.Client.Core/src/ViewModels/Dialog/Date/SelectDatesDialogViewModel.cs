/*
 * Offers three options that exclude each other: this week, last week and a custom range. Tapping
 * one marks only that option selected and enables the date picker only for the range option. The
 * two week options also set FromDate and ToDate relative to the current time. GetFilters rebuilds
 * "From" and "To" chips from the dates on every call, and RemoveFilter uses each chip's FilterType
 * to clear the matching date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using System.Windows.Input;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.Dialog.Date
{
    public class SelectDatesDialogViewModel : DateFilterDialogBaseViewModel
    {

        private const string CurrentWeekString = "CurrentWeek";
        private const string LastWeekString = "LastWeek";
        private const string DateRangeString = "DateRange";

        private Option _thisWeekCheckbox;
        private Option _lastWeekCheckbox;
        private Option _dateRangeCheckbox;
        private ICommand _checkboxTappedCommand;
        private bool _isDatePickerEnabled;

        public SelectDatesDialogViewModel(IFormatSourceFactory formatSourceFactory, ITranslator translator) : base(formatSourceFactory, translator)
        {
            // The constant is also the translation key for the option's label.
            ThisWeekCheckbox = new Option(CurrentWeekString,CurrentWeekString, Translator.Translate(CurrentWeekString), false);
            LastWeekCheckbox = new Option(LastWeekString,LastWeekString,Translator.Translate(LastWeekString), false);
            DateRangeCheckbox = new Option(DateRangeString,DateRangeString, Translator.Translate(DateRangeString), false);
            // This is called directly, before CheckboxTappedCommand exists, so the dialog opens
            // with this week preselected. If now is day D, FromDate is D-7 and ToDate is D, with
            // the current time of day kept.
            ExecuteCheckboxTappedCommand(ThisWeekCheckbox);
            CheckboxTappedCommand = new Command(ExecuteCheckboxTappedCommand);
        }

        public Option ThisWeekCheckbox
        {
            get => _thisWeekCheckbox;
            set => SetProperty(ref _thisWeekCheckbox, value);
        }
        public Option LastWeekCheckbox
        {
            get => _lastWeekCheckbox;
            set => SetProperty(ref _lastWeekCheckbox, value);
        }
        public Option DateRangeCheckbox
        {
            get => _dateRangeCheckbox;
            set => SetProperty(ref _dateRangeCheckbox, value);
        }
        public ICommand CheckboxTappedCommand
        {
            get => _checkboxTappedCommand;
            set => SetProperty(ref _checkboxTappedCommand, value);
        }
        public bool IsDatePickerEnabled
        {
            get => _isDatePickerEnabled;
            set => SetProperty(ref _isDatePickerEnabled, value);
        }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.SelectDateDialogOpenOnMainScreen;

        public override void RemoveFilter(Filter appliedFilter)
        {
            // The match is on the displayed Value text, because the chip passed in may be a
            // different instance from the one stored in Filters.
            Filter filter = Filters.SingleOrDefault(a => a.Value == appliedFilter.Value);
            if (filter == null)
            {
                return;
            }

            Filters.Remove(filter);

            // FilterType chooses which date to clear; a chip of any other type is only removed
            // from the list.
            switch (filter.FilterType)
            {
                case "FromDate":
                    FromDate = null;
                    break;
                case "ToDate":
                    ToDate = null;
                    break;
            }
        }

        /// <summary>
        /// This replaces the base version entirely: only the dates are cleared, and Filters keeps
        /// its old chips until the next GetFilters call rebuilds them.
        /// </summary>
        public override void RemoveFilters()
        {
            FromDate = null;
            ToDate = null;
        }

        public override IEnumerable<Filter> GetFilters()
        {
            // The same list instance is cleared and refilled, so a caller holding an earlier
            // result sees it change.
            Filters.Clear();

            if (FromDate != null)
            {
                Filter fromFilter = new Filter
                {
                    Value = Translator.Translate("From") + ": " + FromDate?.ToString(DateTimeFormatSource.GetFormat()),
                    FilterType = "FromDate"
                };

                Filters.Add(fromFilter);
            }

            if (ToDate != null)
            {
                Filter toFilter = new Filter
                {
                    Value = Translator.Translate("To") + ": " + ToDate?.ToString(DateTimeFormatSource.GetFormat()),
                    FilterType = "ToDate"
                };

                Filters.Add(toFilter);
            }

            return Filters;
        }

        /// <summary>
        /// Clear goes back to the this-week preset rather than to empty dates. There is no await,
        /// so this completes synchronously.
        /// </summary>
        protected override async Task ExecuteClearCommand()
        {
            ExecuteCheckboxTappedCommand(ThisWeekCheckbox);
        }

        /// <summary>
        /// A parameter that is not an Option is ignored. Choosing the range option only enables the
        /// picker and leaves the current dates as they are.
        /// </summary>
        private void ExecuteCheckboxTappedCommand(object parameter)
        {
            if (parameter is Option selected)
            {
                ThisWeekCheckbox.IsSelected = ThisWeekCheckbox == selected;
                LastWeekCheckbox.IsSelected = LastWeekCheckbox == selected;
                DateRangeCheckbox.IsSelected = IsDatePickerEnabled = DateRangeCheckbox == selected;

                if (ThisWeekCheckbox == selected)
                {
                    FromDate = DateTime.Now.AddDays(-7);
                    ToDate = DateTime.Now;
                }
                else if (LastWeekCheckbox == selected)
                {
                    // If now is day D, last week runs from D-14 to D-7.
                    FromDate = DateTime.Now.AddDays(-14);
                    ToDate = DateTime.Now.AddDays(-7);
                }
            }
        }
    }
}
