/*
 * A Button subclass that adds a bindable Thickness property named Padding, defaulting to zero
 * thickness; the code shown only stores and returns it.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    [ExcludeFromCodeCoverage]
    public class ButtonWithoutPadding : Button
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(ButtonWithoutPadding), default(Thickness));

        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }
    }
}
