using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.Dialog
{
    /// <summary>
    /// One line of the calendar guide: a colour swatch and what it stands for.
    /// </summary>
    public class CalendarColorLegendItem
    {
        public Color ColorCode { get; set; }

        public string ItemDescription { get; set; }
    }
}
