using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Effects
{
    /// <summary>
    /// Routes to the platform effect of the same name, which the platform head supplies.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class NoBounceListEffect : RoutingEffect
    {
        public NoBounceListEffect() : base("TelvaVex.NoBounceListEffect")
        {
        }
    }
}
