/*
 * Draws an indeterminate loading bar from two boxes in a clipped absolute layout: a full-size
 * track with a narrower indicator above it. Placing the control in a parent starts a repeating
 * animation that slides the indicator by translation, and removing it stops the animation. The
 * colour properties write straight into the boxes.
 */
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    /// <summary>
    /// A thin loading bar: a stretch of IndicatorColor sweeps over a track of TrackColor from left
    /// to right, again and again, while the bar is on screen.
    /// </summary>
    public class LinearActivityIndicator : ContentView
    {
        public static readonly BindableProperty TrackColorProperty =
            BindableProperty.Create(nameof(TrackColor), typeof(Color), typeof(LinearActivityIndicator), Color.LightGray,
                propertyChanged: (bindable, oldValue, newValue) => ((LinearActivityIndicator)bindable)._track.Color = (Color)newValue);

        public static readonly BindableProperty IndicatorColorProperty =
            BindableProperty.Create(nameof(IndicatorColor), typeof(Color), typeof(LinearActivityIndicator), Color.Accent,
                propertyChanged: (bindable, oldValue, newValue) => ((LinearActivityIndicator)bindable)._indicator.Color = (Color)newValue);

        private const string AnimationName = "LinearActivityIndicatorSweep";

        /// <summary>Part of the bar width the moving stretch covers.</summary>
        private const double IndicatorShare = 0.3;

        private readonly BoxView _track;
        private readonly BoxView _indicator;

        public LinearActivityIndicator()
        {
            // The defaults are copied here because the propertyChanged callbacks run only when a
            // colour is set later.
            _track = new BoxView { Color = TrackColor };
            _indicator = new BoxView { Color = IndicatorColor };

            // Clipping hides the indicator while it enters past the left edge and leaves past the
            // right edge.
            var layout = new AbsoluteLayout { IsClippedToBounds = true };
            AbsoluteLayout.SetLayoutFlags(_track, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(_track, new Rectangle(0, 0, 1, 1));
            // Only the size is proportional, at 0.3 of the width and full height, so the indicator
            // sits at x 0 and moves by TranslationX alone.
            AbsoluteLayout.SetLayoutFlags(_indicator, AbsoluteLayoutFlags.SizeProportional);
            AbsoluteLayout.SetLayoutBounds(_indicator, new Rectangle(0, 0, IndicatorShare, 1));
            layout.Children.Add(_track);
            layout.Children.Add(_indicator);

            HeightRequest = 4;
            Content = layout;
        }

        public Color TrackColor
        {
            get => (Color)GetValue(TrackColorProperty);
            set => SetValue(TrackColorProperty, value);
        }

        public Color IndicatorColor
        {
            get => (Color)GetValue(IndicatorColorProperty);
            set => SetValue(IndicatorColorProperty, value);
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            // The sweep runs from the moment the bar is placed until it is taken away.
            if (Parent != null)
            {
                // The value runs from -0.3 to 1 times Width, which is read on each frame. For a
                // 200-wide bar, the 60-wide indicator goes from -60, fully hidden, to 200, just
                // past the end.
                var sweep = new Animation(share => _indicator.TranslationX = share * Width, -IndicatorShare, 1);
                // Each sweep takes 1200 ms. The repeat check also ends the loop once the bar has
                // no parent.
                sweep.Commit(this, AnimationName, 16, 1200, Easing.Linear, repeat: () => Parent != null);
            }
            else
            {
                // The name must match the one used in Commit.
                this.AbortAnimation(AnimationName);
            }
        }
    }
}
