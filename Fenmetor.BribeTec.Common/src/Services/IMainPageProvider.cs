/*
 * Holds the Xamarin.Forms Page used as the main page; it can be read and set.
 */
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Common.Services
{
    public interface IMainPageProvider
    {
        Page MainPage { get; set; }
    }
}
