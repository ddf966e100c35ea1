// Stand-in for the XamForms.Controls.Calendar package (not served here): a day the calendar
// control draws in its own colours, and whether the user may select it. A colour left null keeps
// the calendar's own.
using System;
using Xamarin.Forms;

namespace XamForms.Controls
{
    public class SpecialDate
    {
        public SpecialDate(DateTime date)
        {
            Date = date;
        }

        public DateTime Date { get; set; }

        public Color? BackgroundColor { get; set; }

        public Color? BorderColor { get; set; }

        public Color? TextColor { get; set; }

        public bool Selectable { get; set; } = true;
    }
}
