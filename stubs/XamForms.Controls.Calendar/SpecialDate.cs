// Stand-in for the XamForms.Controls.Calendar package (not served here): a day the calendar
// control draws in its own colours, and whether the user may select it.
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

        public Color BackgroundColor { get; set; } = Color.Default;

        public Color BorderColor { get; set; } = Color.Default;

        public Color TextColor { get; set; } = Color.Default;

        public bool Selectable { get; set; } = true;
    }
}
