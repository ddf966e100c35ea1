/*
 * Builds a Frame card whose margin and corner radius follow five bool bindable properties. Every
 * property comes from one helper whose change callback runs UpdateLayout, which rebuilds the whole
 * margin and corner radius together. The constructor also runs it, so a card left at its defaults
 * gets a margin of 8 on each side and a corner radius of 4.
 */
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.Controls
{
    /// <summary>
    /// A card around one view: rounded corners, no shadow, padding, and a margin on every side
    /// that IsNoMarginLeft/Top/Right/Bottom take away side by side. A full-width card is a strip
    /// with square corners.
    /// </summary>
    public class ViewCard : Frame
    {
        private const double CardMargin = 8;
        private const float CardCornerRadius = 4;

        /// <summary>
        /// Each flag defaults to false, so a new card keeps all four margins and its rounded
        /// corners until XAML or a binding sets a flag.
        /// </summary>
        public static readonly BindableProperty IsFullWidthProperty = Create(nameof(IsFullWidth));
        public static readonly BindableProperty IsNoMarginLeftProperty = Create(nameof(IsNoMarginLeft));
        public static readonly BindableProperty IsNoMarginTopProperty = Create(nameof(IsNoMarginTop));
        public static readonly BindableProperty IsNoMarginRightProperty = Create(nameof(IsNoMarginRight));
        public static readonly BindableProperty IsNoMarginBottomProperty = Create(nameof(IsNoMarginBottom));

        public ViewCard()
        {
            HasShadow = false;
            // Padding uses the same value as the margin, 8 on each side.
            Padding = new Thickness(CardMargin);
            // Default values raise no property change, so without this call a card with no flags
            // set would keep no card margin or radius.
            UpdateLayout();
        }

        public bool IsFullWidth
        {
            get => (bool)GetValue(IsFullWidthProperty);
            set => SetValue(IsFullWidthProperty, value);
        }

        public bool IsNoMarginLeft
        {
            get => (bool)GetValue(IsNoMarginLeftProperty);
            set => SetValue(IsNoMarginLeftProperty, value);
        }

        public bool IsNoMarginTop
        {
            get => (bool)GetValue(IsNoMarginTopProperty);
            set => SetValue(IsNoMarginTopProperty, value);
        }

        public bool IsNoMarginRight
        {
            get => (bool)GetValue(IsNoMarginRightProperty);
            set => SetValue(IsNoMarginRightProperty, value);
        }

        public bool IsNoMarginBottom
        {
            get => (bool)GetValue(IsNoMarginBottomProperty);
            set => SetValue(IsNoMarginBottomProperty, value);
        }

        /// <summary>
        /// A change to any one flag recomputes both the margin and the radius, not just its own
        /// side.
        /// </summary>
        private static BindableProperty Create(string name) =>
            BindableProperty.Create(name, typeof(bool), typeof(ViewCard), false,
                propertyChanged: (bindable, oldValue, newValue) => ((ViewCard)bindable).UpdateLayout());

        private void UpdateLayout()
        {
            // Example: IsNoMarginLeft and IsNoMarginRight set to true give a margin of 0, 8, 0, 8.
            Margin = new Thickness(
                IsNoMarginLeft ? 0 : CardMargin,
                IsNoMarginTop ? 0 : CardMargin,
                IsNoMarginRight ? 0 : CardMargin,
                IsNoMarginBottom ? 0 : CardMargin);
            // IsFullWidth changes only the corners; the margins still come from the IsNoMargin
            // flags.
            CornerRadius = IsFullWidth ? 0 : CardCornerRadius;
        }
    }
}
