using System.Collections.Generic;
using System.Linq;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.Dialog
{
    /// <summary>
    /// The colour key of the availability calendars. Each booking state takes the colour the
    /// calendar cells use: the app resource named after that state, as BookingStatusToColorConverter
    /// reads it.
    /// </summary>
    public class CalendarAvailabilityGuideViewModel : BaseDialogViewModel
    {
        /// <summary>
        /// Resource key of the cell colour, then the text key of its description.
        /// </summary>
        private static readonly (string ColorKey, string TextKey)[] Legend =
        {
            ("Confirmed", "Confirmed"),
            ("ProvisionalBookingColor", "Provisional"),
            ("ProvisionalOnlineLock", "ProvisionalOnlineLock"),
            ("CheckedIn", "CheckedIn"),
            ("CheckedOut", "CheckedOut"),
            ("FutureRenewal", "FutureRenewal"),
            ("Unavailable", "Unavailable"),
        };

        public CalendarAvailabilityGuideViewModel()
        {
            var translator = Fenmetor.BribeTec.Client.Helpers.Translator.Instance;
            ColorLegendItems = Legend.Select(item => new CalendarColorLegendItem
            {
                ColorCode = FindColor(item.ColorKey),
                ItemDescription = translator?.Translate(item.TextKey) ?? item.TextKey,
            }).ToList();
        }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.Guide;

        public IReadOnlyList<CalendarColorLegendItem> ColorLegendItems { get; }

        private static Color FindColor(string key)
        {
            var resources = Application.Current?.Resources;
            return resources != null && resources.TryGetValue(key, out var value) && value is Color color ? color : Color.Default;
        }
    }
}
