/*
 * Shows an image cropped to a circle, optionally ringed in a border colour, by nesting two rounded
 * Frames: the outer one paints the border colour through its padding and the inner one clips the
 * image. Every size or colour change goes through UpdateShape, which recomputes both frames from
 * the current diameter and border width.
 */
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    /// <summary>
    /// An image cut to a circle of CircleDiameter, with a ring of BorderWidth in BorderColor.
    /// </summary>
    public class CircleImage : ContentView
    {
        /// <summary>
        /// Only the source goes straight to the image; the shape does not depend on it.
        /// </summary>
        public static readonly BindableProperty ImageSourceProperty =
            BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(CircleImage), null,
                propertyChanged: (bindable, oldValue, newValue) => ((CircleImage)bindable)._image.Source = (ImageSource)newValue);

        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(CircleImage), Color.Transparent,
                propertyChanged: (bindable, oldValue, newValue) => ((CircleImage)bindable).UpdateShape());

        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(CircleImage), 0d,
                propertyChanged: (bindable, oldValue, newValue) => ((CircleImage)bindable).UpdateShape());

        public static readonly BindableProperty CircleDiameterProperty =
            BindableProperty.Create(nameof(CircleDiameter), typeof(double), typeof(CircleImage), 40d,
                propertyChanged: (bindable, oldValue, newValue) => ((CircleImage)bindable).UpdateShape());

        private readonly Image _image;
        private readonly Frame _ring;
        private readonly Frame _clip;

        public CircleImage()
        {
            // AspectFill covers the whole inner circle and lets the clipping frame crop whatever
            // falls outside it.
            _image = new Image { Aspect = Aspect.AspectFill };
            _clip = new Frame { Padding = 0, HasShadow = false, IsClippedToBounds = true, BackgroundColor = Color.Transparent, Content = _image };
            _ring = new Frame { HasShadow = false, IsClippedToBounds = true, Content = _clip };
            Content = _ring;
            // Change callbacks do not run for the default values (diameter 40, border 0,
            // transparent colour), so the shape is set once here.
            UpdateShape();
        }

        public ImageSource ImageSource
        {
            get => (ImageSource)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public double BorderWidth
        {
            get => (double)GetValue(BorderWidthProperty);
            set => SetValue(BorderWidthProperty, value);
        }

        public double CircleDiameter
        {
            get => (double)GetValue(CircleDiameterProperty);
            set => SetValue(CircleDiameterProperty, value);
        }

        private void UpdateShape()
        {
            var diameter = CircleDiameter;
            var border = BorderWidth;
            // Example: diameter 40 and border 2 give a ring 40 wide with radius 20 and padding 2,
            // and an inner circle 36 wide with radius 18.
            var inner = diameter - 2 * border;

            // The ring is the outer circle in the border colour; the image sits inset by the
            // border width in a circle of its own.
            _ring.WidthRequest = _ring.HeightRequest = diameter;
            _ring.CornerRadius = (float)(diameter / 2);
            _ring.Padding = new Thickness(border);
            _ring.BackgroundColor = BorderColor;
            _clip.WidthRequest = _clip.HeightRequest = inner;
            _clip.CornerRadius = (float)(inner / 2);
            // The control itself requests the full diameter so the parent lays it out as a square
            // of that size.
            WidthRequest = HeightRequest = diameter;
        }
    }
}
