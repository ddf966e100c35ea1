/*
 * Shows four optional texts in two equal columns, company over web site on the left and contact
 * over e-mail on the right, above a thin coloured line, and runs a bound command when tapped
 * anywhere on it. Each text property's change callback goes through SetText, which both sets a
 * label and shows or hides it, so empty values collapse instead of leaving gaps. The labels start
 * hidden because the callbacks do not fire for the null defaults.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    /// <summary>
    /// The customer context of a screen in two columns: the company (name and web site) on the
    /// left, the contact (name and e-mail) on the right, and a line in SeparatorColor along the
    /// bottom. A tap runs Command. Empty texts take no room.
    /// </summary>
    public class ContextTwoColumnView : ContentView
    {
        /// <summary>
        /// All four text properties share this pattern: the callback casts the bindable to this
        /// view and hands the matching label to SetText.
        /// </summary>
        public static readonly BindableProperty CompanyNameProperty =
            BindableProperty.Create(nameof(CompanyName), typeof(string), typeof(ContextTwoColumnView), null,
                propertyChanged: (bindable, oldValue, newValue) => SetText(((ContextTwoColumnView)bindable)._companyNameLabel, (string)newValue));

        public static readonly BindableProperty CompanyWebSiteProperty =
            BindableProperty.Create(nameof(CompanyWebSite), typeof(string), typeof(ContextTwoColumnView), null,
                propertyChanged: (bindable, oldValue, newValue) => SetText(((ContextTwoColumnView)bindable)._companyWebSiteLabel, (string)newValue));

        public static readonly BindableProperty ContactNameProperty =
            BindableProperty.Create(nameof(ContactName), typeof(string), typeof(ContextTwoColumnView), null,
                propertyChanged: (bindable, oldValue, newValue) => SetText(((ContextTwoColumnView)bindable)._contactNameLabel, (string)newValue));

        public static readonly BindableProperty ContactEmailProperty =
            BindableProperty.Create(nameof(ContactEmail), typeof(string), typeof(ContextTwoColumnView), null,
                propertyChanged: (bindable, oldValue, newValue) => SetText(((ContextTwoColumnView)bindable)._contactEmailLabel, (string)newValue));

        /// <summary>
        /// Only the separator line follows this colour.
        /// </summary>
        public static readonly BindableProperty SeparatorColorProperty =
            BindableProperty.Create(nameof(SeparatorColor), typeof(Color), typeof(ContextTwoColumnView), Color.LightGray,
                propertyChanged: (bindable, oldValue, newValue) => ((ContextTwoColumnView)bindable)._separator.Color = (Color)newValue);

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ContextTwoColumnView));

        private readonly Label _companyNameLabel;
        private readonly Label _companyWebSiteLabel;
        private readonly Label _contactNameLabel;
        private readonly Label _contactEmailLabel;
        private readonly BoxView _separator;

        public ContextTwoColumnView()
        {
            _companyNameLabel = NewLabel(16, FontAttributes.Bold);
            _companyWebSiteLabel = NewLabel(13, FontAttributes.None);
            _contactNameLabel = NewLabel(16, FontAttributes.Bold);
            _contactEmailLabel = NewLabel(13, FontAttributes.None);
            // The constructor reads the property's default (light grey) here because the change
            // callback does not run for a default.
            _separator = new BoxView { HeightRequest = 2, Color = SeparatorColor };

            // Two star columns split the width evenly, so a long company name truncates at the
            // middle rather than pushing the contact column aside.
            var layout = new Grid
            {
                Padding = new Thickness(12, 8),
                ColumnSpacing = 10,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            layout.Children.Add(new StackLayout { Spacing = 0, Children = { _companyNameLabel, _companyWebSiteLabel } }, 0, 0);
            layout.Children.Add(new StackLayout { Spacing = 0, Children = { _contactNameLabel, _contactEmailLabel } }, 1, 0);

            // The separator sits below the grid, outside its padding, so it runs the full width of
            // the view.
            Content = new StackLayout { Spacing = 0, Children = { layout, _separator } };

            var tapGestureRecognizer = new TapGestureRecognizer();
            // The command is fetched on each tap, so a later rebinding applies; it runs with a
            // null parameter and only when CanExecute(null) is true.
            tapGestureRecognizer.Tapped += (sender, args) =>
            {
                var command = Command;
                if (command != null && command.CanExecute(null))
                {
                    command.Execute(null);
                }
            };
            // The recognizer is on the whole view, so taps on any label, the padding or the line
            // all trigger the command.
            GestureRecognizers.Add(tapGestureRecognizer);
        }

        public string CompanyName
        {
            get => (string)GetValue(CompanyNameProperty);
            set => SetValue(CompanyNameProperty, value);
        }

        public string CompanyWebSite
        {
            get => (string)GetValue(CompanyWebSiteProperty);
            set => SetValue(CompanyWebSiteProperty, value);
        }

        public string ContactName
        {
            get => (string)GetValue(ContactNameProperty);
            set => SetValue(ContactNameProperty, value);
        }

        public string ContactEmail
        {
            get => (string)GetValue(ContactEmailProperty);
            set => SetValue(ContactEmailProperty, value);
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
        /// Each label is created hidden and single-line with tail truncation; SetText makes it
        /// visible once it has text.
        /// </summary>
        private static Label NewLabel(double fontSize, FontAttributes fontAttributes)
        {
            return new Label { FontSize = fontSize, FontAttributes = fontAttributes, LineBreakMode = LineBreakMode.TailTruncation, IsVisible = false };
        }

        private static void SetText(Label label, string text)
        {
            label.Text = text;
            // Whitespace-only text counts as non-empty here and keeps the label visible; only null
            // or empty hides it.
            label.IsVisible = !string.IsNullOrEmpty(text);
        }
    }
}
