/*
 * Holds one centred caption and copies Text, FontSize and LineBreakMode onto that inner label
 * whenever they change; layout, colours and tap handling belong to the group.
 */
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    /// <summary>
    /// One segment of a SegmentedButtonGroup: a caption the group colours by selection.
    /// </summary>
    public class SegmentedButton : ContentView
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(SegmentedButton), null,
                propertyChanged: (bindable, oldValue, newValue) => ((SegmentedButton)bindable).Label.Text = (string)newValue);

        /// <summary>
        /// The -1 default means no size of its own: a default never runs the callback, so the label
        /// keeps its own size, and the group applies FontSize only when it is above zero.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(double), typeof(SegmentedButton), -1d,
                propertyChanged: (bindable, oldValue, newValue) => ((SegmentedButton)bindable).Label.FontSize = (double)newValue);

        public static readonly BindableProperty LineBreakModeProperty =
            BindableProperty.Create(nameof(LineBreakMode), typeof(LineBreakMode), typeof(SegmentedButton), LineBreakMode.WordWrap,
                propertyChanged: (bindable, oldValue, newValue) => ((SegmentedButton)bindable).Label.LineBreakMode = (LineBreakMode)newValue);

        public SegmentedButton()
        {
            // The caption ignores input so that a tap lands on this view, where
            // SegmentedButtonGroup attaches its tap recognizer.
            Label = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                InputTransparent = true
            };
            // Keeps the caption 4 units from the segment's left and right edges.
            Padding = new Thickness(4, 0);
            Content = Label;
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public LineBreakMode LineBreakMode
        {
            get => (LineBreakMode)GetValue(LineBreakModeProperty);
            set => SetValue(LineBreakModeProperty, value);
        }

        /// <summary>
        /// The caption, which the group styles and colours.
        /// </summary>
        internal Label Label { get; }
    }
}
