/*
 * Parameterless routing effect that only names the platform effect to resolve.
 */
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Effects
{
    public class WheelsTimePickerEffect : RoutingEffect
    {
        public WheelsTimePickerEffect() : base("TelvaVex.WheelsTimePickerEffect")
        {
        }
    }
}
