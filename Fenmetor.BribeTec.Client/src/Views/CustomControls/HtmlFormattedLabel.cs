/*
 * Declares a Xamarin.Forms Label subclass that adds nothing beyond an empty constructor.
 */
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    public class HtmlFormattedLabel : Label
    {
        public HtmlFormattedLabel() : base()
        {
        }
    }
}
