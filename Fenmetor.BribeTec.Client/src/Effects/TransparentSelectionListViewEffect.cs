/*
 * Routing effect with no properties. Its group-qualified name must match the name a platform
 * effect is exported under.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using RoutingEffect = Xamarin.Forms.RoutingEffect;

namespace Fenmetor.BribeTec.Client.Effects
{
    [ExcludeFromCodeCoverage]
    public class TransparentSelectionListViewEffect : RoutingEffect
    {
        public TransparentSelectionListViewEffect() : base("TelvaVex.TransparentSelectionListViewEffect")
        {
        }
    }
}
