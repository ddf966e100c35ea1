/*
 * Keeps an optional start and end date for a date filter dialog and turns them into Filter chips.
 * GetFilters rebuilds the shared Filters list from FromDate and ToDate on each call. RemoveFilter
 * and the clear command work back from a chip to the date it came from, because each chip's
 * FilterType holds that property's name.
 */
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using System.Linq;
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.Dialog.Date
{
    public class DateFilterViewModel : DateFilterDialogBaseViewModel
    {
        public DateFilterViewModel(IFormatSourceFactory formatSourceFactory, ITranslator translator) : base(formatSourceFactory, translator)
        {
        }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.OpenDateFilter;

        public override void RemoveFilter(Filter appliedFilter)
        {
            // Chips are matched by their display text, and SingleOrDefault throws if two entries
            // share that text.
            var foundFilter = Filters.SingleOrDefault(a => a.Value == appliedFilter.Value);

            if (foundFilter == null)
                return;

            Filters.Remove(foundFilter);

            // FilterType was set with nameof in GetFilters, so it names the date property to
            // reset.
            switch (foundFilter.FilterType)
            {
                case nameof(FromDate):
                    FromDate = null;
                    break;
                case nameof(ToDate):
                    ToDate = null;
                    break;
                default:
                    break;
            }
        }

        public override void RemoveFilters()
        {
            // Only the dates are reset here, and the Filters list is rebuilt from them on the next
            // GetFilters call.
            FromDate = null;
            ToDate = null;
        }

        public override System.Collections.Generic.IEnumerable<Filter> GetFilters()
        {
            // Clearing first means repeated calls never pile up stale chips.
            Filters.Clear();

            if (FromDate != null)
            {
                var filterFrom = new Filter
                {
                    Value = "From: " + FromDate.Value.ToString(DateTimeFormatSource.GetFormat()),
                    FilterType = nameof(FromDate)
                };
                Filters.Add(filterFrom);
            }

            if (ToDate != null)
            {
                var filterTo = new Filter
                {
                    Value = "To: " + ToDate.Value.ToString(DateTimeFormatSource.GetFormat()),
                    FilterType = nameof(ToDate)
                };
                Filters.Add(filterTo);
            }

            return Filters;
        }

        protected override async Task ExecuteClearCommand()
        {
            FromDate = null;
            ToDate = null;
            await ApplyCommand?.ExecuteAsync();
        }
    }
}
