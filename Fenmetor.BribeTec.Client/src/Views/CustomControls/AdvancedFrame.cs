/*
 * A Frame with its own background, shadow and padding cleared. It adds two bindable properties,
 * InnerBackground and Corners, that only store values set in XAML or by binding, with defaults of
 * an empty Color and RoundedCorners.None.
 */
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    public class AdvancedFrame : Frame
    {
        public static readonly BindableProperty InnerBackgroundProperty =
            BindableProperty.Create(nameof(InnerBackground), typeof(Color), typeof(AdvancedFrame), new Color());
        public static readonly BindableProperty CornersProperty =
            BindableProperty.Create(nameof(Corners), typeof(RoundedCorners), typeof(AdvancedFrame),
                RoundedCorners.None);

        public AdvancedFrame()
        {
            // With no background, shadow or padding, child content sits flush against the frame's
            // edge.
            BackgroundColor = Color.Transparent;
            HasShadow = false;
            Padding = new Thickness(0, 0, 0, 0);
        }

        public Color InnerBackground
        {
            get => (Color)GetValue(InnerBackgroundProperty);
            set => SetValue(InnerBackgroundProperty, value);
        }

        public RoundedCorners Corners
        {
            get => (RoundedCorners)GetValue(CornersProperty);
            set => SetValue(CornersProperty, value);
        }
    }
}
