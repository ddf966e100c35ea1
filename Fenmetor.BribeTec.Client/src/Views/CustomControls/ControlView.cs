/*
 * Lays out a validated input in a three-row grid: a small floating placeholder on top, the input
 * with an optional trailing font icon in the middle, and an error line at the bottom. Subclasses
 * put their input into View and call UpdateFloatingPlaceholder on focus and text changes, since
 * this class does not see their events itself. Errors and IsValid both feed UpdateError, which
 * shows the first non-empty error only while IsValid is false.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    /// <summary>
    /// Frame shared by the validatable input controls: the input (View) with an optional icon on
    /// its right, the placeholder floating above it while the input has focus or a value, and the
    /// first validation error under it while the control is not valid.
    /// </summary>
    public class ControlView : ContentView
    {
        /// <summary>
        /// The input is wrapped in its own ContentView, so replacing it swaps only that container's
        /// content and leaves the grid as it is.
        /// </summary>
        public static readonly BindableProperty ViewProperty =
            BindableProperty.Create(nameof(View), typeof(View), typeof(ControlView), null,
                propertyChanged: (bindable, oldValue, newValue) => ((ControlView)bindable)._viewContainer.Content = (View)newValue);

        public static readonly BindableProperty IconSourceProperty =
            BindableProperty.Create(nameof(IconSource), typeof(string), typeof(ControlView), null,
                propertyChanged: OnIconSourceChanged);

        public static readonly BindableProperty ErrorMarginProperty =
            BindableProperty.Create(nameof(ErrorMargin), typeof(Thickness), typeof(ControlView), default(Thickness),
                propertyChanged: (bindable, oldValue, newValue) => ((ControlView)bindable)._errorLabel.Margin = (Thickness)newValue);

        /// <summary>
        /// Only assigning a different list runs UpdateError; adding to or removing from the current
        /// list changes nothing on screen until Errors or IsValid is set again.
        /// </summary>
        public static readonly BindableProperty ErrorsProperty =
            BindableProperty.Create(nameof(Errors), typeof(List<string>), typeof(ControlView), new List<string>(), BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) => ((ControlView)bindable).UpdateError());

        /// <summary>
        /// Defaults to true, so the error line stays hidden until the control is marked invalid.
        /// </summary>
        public static readonly BindableProperty IsValidProperty =
            BindableProperty.Create(nameof(IsValid), typeof(bool), typeof(ControlView), true, BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) => ((ControlView)bindable).UpdateError());

        public static readonly BindableProperty PlaceholderProperty =
            BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(ControlView), null,
                propertyChanged: (bindable, oldValue, newValue) => ((ControlView)bindable)._placeholderLabel.Text = (string)newValue);

        public static readonly BindableProperty PlaceholderColorProperty =
            BindableProperty.Create(nameof(PlaceholderColor), typeof(Color), typeof(ControlView), Color.Gray,
                propertyChanged: (bindable, oldValue, newValue) => ((ControlView)bindable)._placeholderLabel.TextColor = (Color)newValue);

        private readonly Label _placeholderLabel;
        private readonly ContentView _viewContainer;
        private readonly FontIcon _icon;
        private readonly Label _errorLabel;

        public ControlView()
        {
            // The colour is copied from the property default because change callbacks do not run
            // for defaults; the label stays hidden until UpdateFloatingPlaceholder shows it.
            _placeholderLabel = new Label { FontSize = 12, IsVisible = false, TextColor = PlaceholderColor };
            _viewContainer = new ContentView { HorizontalOptions = LayoutOptions.FillAndExpand };
            // InputTransparent keeps the icon from taking taps; it is hidden until IconSource is
            // set.
            _icon = new FontIcon { FontSize = 20, IsVisible = false, InputTransparent = true, VerticalOptions = LayoutOptions.Center, TextColor = Color.Gray };
            _errorLabel = new Label { FontSize = 12, IsVisible = false, TextColor = Color.Red };

            // All rows are Auto, so a hidden placeholder or error row takes no height and the
            // input sits at the top.
            var layout = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };

            layout.Children.Add(_placeholderLabel, 0, 0);
            // The placeholder and the error span both columns so their text can run across the
            // icon column.
            Grid.SetColumnSpan(_placeholderLabel, 2);
            layout.Children.Add(_viewContainer, 0, 1);
            layout.Children.Add(_icon, 1, 1);
            layout.Children.Add(_errorLabel, 0, 2);
            Grid.SetColumnSpan(_errorLabel, 2);

            Content = layout;
        }

        public View View
        {
            get => (View)GetValue(ViewProperty);
            set => SetValue(ViewProperty, value);
        }

        public string IconSource
        {
            get => (string)GetValue(IconSourceProperty);
            set => SetValue(IconSourceProperty, value);
        }

        public Thickness ErrorMargin
        {
            get => (Thickness)GetValue(ErrorMarginProperty);
            set => SetValue(ErrorMarginProperty, value);
        }

        public List<string> Errors
        {
            get => (List<string>)GetValue(ErrorsProperty);
            set => SetValue(ErrorsProperty, value);
        }

        public bool IsValid
        {
            get => (bool)GetValue(IsValidProperty);
            set => SetValue(IsValidProperty, value);
        }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        public Color PlaceholderColor
        {
            get => (Color)GetValue(PlaceholderColorProperty);
            set => SetValue(PlaceholderColorProperty, value);
        }

        /// <summary>
        /// Where the floating placeholder sits, for inputs whose text starts further in.
        /// </summary>
        protected Thickness FloatingPlaceholderMargin
        {
            get => _placeholderLabel.Margin;
            set => _placeholderLabel.Margin = value;
        }

        /// <summary>
        /// The placeholder floats above the input while the input has focus or holds a value; an
        /// empty, unfocused input shows its own placeholder instead.
        /// </summary>
        protected void UpdateFloatingPlaceholder(bool isFocused, bool isEmpty)
        {
            // Example: with Placeholder "Amount", a focused empty input or an unfocused filled one
            // shows the label, while an unfocused empty one hides it; an empty Placeholder hides
            // it in every case.
            _placeholderLabel.IsVisible = !string.IsNullOrEmpty(Placeholder) && (isFocused || !isEmpty);
        }

        private void UpdateError()
        {
            // Null Errors and lists holding only null or empty entries both give a null error,
            // which keeps the label hidden even when IsValid is false.
            var error = Errors?.FirstOrDefault(e => !string.IsNullOrEmpty(e));
            _errorLabel.Text = error;
            // Example: Errors ["", "Required"] with IsValid false shows "Required"; the same list
            // with IsValid true shows nothing.
            _errorLabel.IsVisible = !IsValid && error != null;
        }

        private static void OnIconSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var controlView = (ControlView)bindable;
            controlView._icon.Icon = (string)newValue;
            // A null or empty name hides the icon, so its Auto column collapses and the input
            // takes the full width.
            controlView._icon.IsVisible = !string.IsNullOrEmpty((string)newValue);
        }
    }
}
