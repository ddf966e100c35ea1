/*
 * Declares an Entry subclass that adds no behavior beyond Xamarin.Forms.Entry.
 */
namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    public class TelephoneExtensionsEntry : Xamarin.Forms.Entry
    {
        public TelephoneExtensionsEntry()
        {
        }
    }
}
