/*
 * Shows a one-row banner: an optional font icon, a stack of up to three texts (title, description,
 * additional description) and an optional bold text at the right, over a thin coloured line, and
 * runs a bound command on a tap anywhere. Text changes go through SetText and icon changes through
 * OnIconChanged, both of which hide their element when the value is null or empty, so unset parts
 * collapse. SeparatorColor drives both the line and the icon colour, and the constructor copies
 * its default into both because change callbacks do not fire for defaults.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    /// <summary>
    /// The context banner of a screen (the centre, customer or agreement it works on): an icon,
    /// the title with its description and an additional description under it, an additional text
    /// on the right, and a line in SeparatorColor along the bottom. A tap runs Command (usually
    /// the picker that changes the context). Empty texts take no room.
    /// </summary>
    public class ContextView : ContentView
    {
        /// <summary>
        /// The four text properties differ only in which label their callback hands to SetText.
        /// </summary>
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(ContextView), null,
                propertyChanged: (bindable, oldValue, newValue) => SetText(((ContextView)bindable)._titleLabel, (string)newValue));

        public static readonly BindableProperty DescriptionProperty =
            BindableProperty.Create(nameof(Description), typeof(string), typeof(ContextView), null,
                propertyChanged: (bindable, oldValue, newValue) => SetText(((ContextView)bindable)._descriptionLabel, (string)newValue));

        public static readonly BindableProperty AdditionalDescriptionProperty =
            BindableProperty.Create(nameof(AdditionalDescription), typeof(string), typeof(ContextView), null,
                propertyChanged: (bindable, oldValue, newValue) => SetText(((ContextView)bindable)._additionalDescriptionLabel, (string)newValue));

        public static readonly BindableProperty AdditionalTextProperty =
            BindableProperty.Create(nameof(AdditionalText), typeof(string), typeof(ContextView), null,
                propertyChanged: (bindable, oldValue, newValue) => SetText(((ContextView)bindable)._additionalTextLabel, (string)newValue));

        public static readonly BindableProperty IconProperty =
            BindableProperty.Create(nameof(Icon), typeof(string), typeof(ContextView), null,
                propertyChanged: OnIconChanged);

        /// <summary>
        /// OnSeparatorColorChanged updates the line and the icon together, so after any change the
        /// two share one colour.
        /// </summary>
        public static readonly BindableProperty SeparatorColorProperty =
            BindableProperty.Create(nameof(SeparatorColor), typeof(Color), typeof(ContextView), Color.LightGray,
                propertyChanged: OnSeparatorColorChanged);

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ContextView));

        private readonly FontIcon _icon;
        private readonly Label _titleLabel;
        private readonly Label _descriptionLabel;
        private readonly Label _additionalDescriptionLabel;
        private readonly Label _additionalTextLabel;
        private readonly BoxView _separator;

        public ContextView()
        {
            // The icon takes its colour from SeparatorColor rather than a colour of its own, and
            // stays hidden until Icon gets a non-empty value.
            _icon = new FontIcon { FontSize = 26, VerticalOptions = LayoutOptions.Center, IsVisible = false, TextColor = SeparatorColor };
            _titleLabel = new Label { FontSize = 16, FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.TailTruncation, IsVisible = false };
            _descriptionLabel = new Label { FontSize = 13, LineBreakMode = LineBreakMode.TailTruncation, IsVisible = false };
            _additionalDescriptionLabel = new Label { FontSize = 13, LineBreakMode = LineBreakMode.TailTruncation, IsVisible = false };
            // Vertically centred so a single bold line lines up with the middle of the taller text
            // stack.
            _additionalTextLabel = new Label { FontSize = 15, FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center, IsVisible = false };
            _separator = new BoxView { HeightRequest = 2, Color = SeparatorColor };

            // FillAndExpand lets the texts take whatever width the icon and the right-hand text
            // leave over.
            var texts = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { _titleLabel, _descriptionLabel, _additionalDescriptionLabel }
            };

            // Auto columns size to the icon and the right-hand text; the star column between them
            // takes the rest, so a long title truncates instead of pushing them out.
            var layout = new Grid
            {
                Padding = new Thickness(12, 8),
                ColumnSpacing = 10,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            layout.Children.Add(_icon, 0, 0);
            layout.Children.Add(texts, 1, 0);
            layout.Children.Add(_additionalTextLabel, 2, 0);

            // The line is outside the grid's padding and spans the full width.
            Content = new StackLayout { Spacing = 0, Children = { layout, _separator } };

            var tapGestureRecognizer = new TapGestureRecognizer();
            // Command is looked up on each tap and run with a null parameter only if
            // CanExecute(null) allows it, so a null or disabled command makes the tap do nothing.
            tapGestureRecognizer.Tapped += (sender, args) =>
            {
                var command = Command;
                if (command != null && command.CanExecute(null))
                {
                    command.Execute(null);
                }
            };
            GestureRecognizers.Add(tapGestureRecognizer);
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public string Description
        {
            get => (string)GetValue(DescriptionProperty);
            set => SetValue(DescriptionProperty, value);
        }

        public string AdditionalDescription
        {
            get => (string)GetValue(AdditionalDescriptionProperty);
            set => SetValue(AdditionalDescriptionProperty, value);
        }

        public string AdditionalText
        {
            get => (string)GetValue(AdditionalTextProperty);
            set => SetValue(AdditionalTextProperty, value);
        }

        public string Icon
        {
            get => (string)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public Color SeparatorColor
        {
            get => (Color)GetValue(SeparatorColorProperty);
            set => SetValue(SeparatorColorProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        /// <summary>
        /// Whitespace-only text counts as present and keeps the label visible; only null or empty
        /// hides it.
        /// </summary>
        private static void SetText(Label label, string text)
        {
            label.Text = text;
            label.IsVisible = !string.IsNullOrEmpty(text);
        }

        /// <summary>
        /// Sets the glyph and hides the icon for a null or empty name, so it takes no room in its
        /// Auto column.
        /// </summary>
        private static void OnIconChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var contextView = (ContextView)bindable;
            contextView._icon.Icon = (string)newValue;
            contextView._icon.IsVisible = !string.IsNullOrEmpty((string)newValue);
        }

        /// <summary>
        /// Runs only when the colour actually changes, so setting the same colour again does
        /// nothing here.
        /// </summary>
        private static void OnSeparatorColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var contextView = (ContextView)bindable;
            contextView._separator.Color = (Color)newValue;
            contextView._icon.TextColor = (Color)newValue;
        }
    }
}
