/*
 * Routes a platform effect that tints a Switch's on state. XAML sets the attached TrueColor
 * property, and its change handler attaches or updates a SwitchColorEffect on that switch.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Effects
{
    [ExcludeFromCodeCoverage]
    public class SwitchColorEffect : RoutingEffect
    {
        public SwitchColorEffect() : base("TelvaVex.SwitchColorEffect")
        {
        }

        public Color TrueColor { get; set; }

        /// <summary>
        /// Runs whenever the attached TrueColor changes; targets that are not a Switch are ignored.
        /// </summary>
        private static void OnColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is Switch switchObj))
            {
                return;
            }

            var color = (Color) newValue;
            
            var effect = switchObj.Effects.FirstOrDefault(e => e is SwitchColorEffect) as SwitchColorEffect;

            // Transparent is the property default and means no colour. No effect is added, and an
            // existing effect keeps its previous colour.
            if (color == Color.Transparent)
            {
                return;
            }

            // Only one SwitchColorEffect is kept per switch: a later change updates the instance
            // found above instead of adding another.
            if (effect == null)
            {
                effect = new SwitchColorEffect {TrueColor = color};
                switchObj.Effects.Add(effect);
            }

            effect.TrueColor = color;
        }

        public static readonly BindableProperty TrueColorProperty =
            BindableProperty.CreateAttached(
                "TrueColor",
                typeof(Color),
                typeof(SwitchColorEffect),
                Color.Transparent, BindingMode.TwoWay, null, OnColorChanged);
    }
}
