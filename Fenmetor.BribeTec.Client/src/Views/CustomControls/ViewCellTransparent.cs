/*
 * A ViewCell subclass that adds nothing beyond calling the base constructor.
 */
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    public class ViewCellTransparent : ViewCell
    {
        public ViewCellTransparent() : base()
        {
        }
    }
}
