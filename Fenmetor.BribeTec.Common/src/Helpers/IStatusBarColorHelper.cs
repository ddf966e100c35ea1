/*
 * Sets the status bar colour using a Xamarin.Forms Color.
 */
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Common.Helpers
{
    public interface IStatusBarColorHelper
    {
        void ChangeStatusBarColor(Color color);
    }
}
