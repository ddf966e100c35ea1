/*
 * Keeps the two settings of the meeting-room filter dialog, a start time and a sorting rule, and
 * turns them into removable chips. The start time is a business-rule field that is put back to
 * midnight whenever it is cleared, and the sorting rules are built from translated names with one
 * marked as default. GetFilters makes a chip for each setting that differs from its default and
 * tags it with the member's name. RemoveFilter uses that tag to reset just that setting.
 * RemoveFilters resets both, and ClearCommand does the same before applying or closing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Billing;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Common.Util.FormatSource;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.Dialog
{
    /// <summary>
    /// Filter of the meeting room bookings: bookings starting before StartTime are hidden, and the
    /// list is ordered by the selected sorting rule. Midnight and the default rule count as no
    /// filter and give no chip.
    /// </summary>
    public class MeetingRoomFilterDialogViewModel : BaseDialogViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly ITranslator _translator;
        private readonly IFormatSource _dateTimeFormatSource;
        private ObservableCollection<SortingRule<Booking>> _sortingRules;
        private SortingRule<Booking> _selectedSortingRule;
        private AsyncCommand _applyCommand;

        public MeetingRoomFilterDialogViewModel(IFormatSourceFactory formatSourceFactory, ITranslator translator, INavigationService navigationService)
        {
            _navigationService = navigationService;
            _translator = translator;
            // The DateTime format source also supplies the TimeSpan format used in the start-time
            // chip.
            _dateTimeFormatSource = formatSourceFactory.GetFormatSource<DateTime>();

            // Starts at midnight, the value GetFilters treats as no filter.
            StartTime = new BusinessRuleField<TimeSpan?> { Value = TimeSpan.Zero, IsEditable = true, IsVisible = true };
            // A cleared picker means "from the start of the day", since every booking is compared
            // against this value.
            StartTime.ValueChanged += (sender, value) =>
            {
                // A cleared picker is replaced by Zero; the new value is not null, so if
                // ValueChanged fires again this handler does nothing more.
                if (value == null)
                {
                    StartTime.Value = TimeSpan.Zero;
                }
            };

            SortingRules = new ObservableCollection<SortingRule<Booking>>
            {
                new SortingRule<Booking> { Name = translator.Translate("SortByStartTimeEarliestFirst"), Rule = Booking.SortNewToOld, IsDefault = true },
                new SortingRule<Booking> { Name = translator.Translate("SortByStartTimeLatestFirst"), Rule = Booking.SortOldToNew },
            };
            // First rather than FirstOrDefault: exactly one rule in the list above is marked
            // default, so this finds it.
            SelectedSortingRule = SortingRules.First(x => x.IsDefault);

            ClearCommand = new AsyncCommand(ExecuteClearCommandAsync);
        }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.FilterMeetingRoom;

        public BusinessRuleField<TimeSpan?> StartTime { get; }

        public ObservableCollection<SortingRule<Booking>> SortingRules
        {
            get => _sortingRules;
            set => SetProperty(ref _sortingRules, value);
        }

        public SortingRule<Booking> SelectedSortingRule
        {
            get => _selectedSortingRule;
            set => SetProperty(ref _selectedSortingRule, value);
        }

        /// <summary>
        /// Set by the screen that opens the dialog: it closes the dialog and reapplies the filter.
        /// </summary>
        public AsyncCommand ApplyCommand
        {
            get => _applyCommand;
            set => SetProperty(ref _applyCommand, value);
        }

        public AsyncCommand ClearCommand { get; }

        public override IEnumerable<Filter> GetFilters()
        {
            var filters = new List<Filter>();
            // Only a time after midnight gives a chip; for example 9 h 30 min gives the translated
            // "From", a colon and the time in the TimeSpan format, while 00:00 gives none.
            if (StartTime.Value.HasValue && StartTime.Value.Value > TimeSpan.Zero)
            {
                filters.Add(new Filter
                {
                    Value = _translator.Translate("From") + ": " + StartTime.Value.Value.ToString(_dateTimeFormatSource.GetFormat(DateTimeFormats.TimeSpan)),
                    FilterType = nameof(StartTime),
                });
            }

            // A null rule or the default rule gives no sort chip.
            if (SelectedSortingRule != null && !SelectedSortingRule.IsDefault)
            {
                filters.Add(new Filter { Value = SelectedSortingRule.Name, FilterType = nameof(SelectedSortingRule) });
            }

            return filters;
        }

        public void RemoveFilter(Filter appliedFilter)
        {
            // FilterType holds the nameof of the member the chip came from, so each case resets
            // that member only; a null filter or an unknown type matches no case and changes
            // nothing.
            switch (appliedFilter?.FilterType)
            {
                case nameof(StartTime):
                    StartTime.Value = TimeSpan.Zero;
                    break;
                case nameof(SelectedSortingRule):
                    // FirstOrDefault gives null if SortingRules was replaced by a list without a
                    // default; GetFilters then shows no sort chip.
                    SelectedSortingRule = SortingRules.FirstOrDefault(x => x.IsDefault);
                    break;
            }
        }

        public override void RemoveFilters()
        {
            // Zero is written rather than null, so the ValueChanged handler has nothing to
            // correct.
            StartTime.Value = TimeSpan.Zero;
            SelectedSortingRule = SortingRules.FirstOrDefault(x => x.IsDefault);
        }

        /// <summary>
        /// Resets both filters and applies at once; without an apply command the dialog just closes.
        /// </summary>
        private Task ExecuteClearCommandAsync()
        {
            RemoveFilters();
            // The task is returned directly, so the caller awaits whichever of apply or close
            // runs.
            return ApplyCommand != null ? ApplyCommand.ExecuteAsync() : _navigationService.PopDialog();
        }
    }
}
