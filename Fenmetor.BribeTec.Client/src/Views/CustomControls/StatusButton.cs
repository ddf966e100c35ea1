/*
 * Draws one selectable status tile and reports taps to a command. Each property's change callback
 * pushes its value straight into the child views built in the constructor, so those views change
 * only when a property changes. The constructor seeds the frame border and calls UpdateChecked
 * once, so the unchecked look is in place before any binding runs. BorderColor and
 * IsCheckedIconVisible both go through UpdateChecked, because the check mark and the frame border
 * depend on the two together. A tap reads Command and LabelText at tap time, so rebinding either
 * takes effect on the next tap.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    /// <summary>
    /// A square status choice: an icon over a label inside a border. A tap runs Command with
    /// LabelText, the name of the status; a check mark shows while IsCheckedIconVisible.
    /// </summary>
    public class StatusButton : ContentView
    {
        /// <summary>
        /// Fires only on change, so the default null is never pushed; the icon view is created
        /// without an icon.
        /// </summary>
        public static readonly BindableProperty IconProperty =
            BindableProperty.Create(nameof(Icon), typeof(string), typeof(StatusButton), null,
                propertyChanged: (bindable, oldValue, newValue) => ((StatusButton)bindable)._icon.Icon = (string)newValue);

        /// <summary>
        /// Color.Default is not pushed either, so the icon keeps the text colour the FontIcon
        /// starts with until IconColor is set.
        /// </summary>
        public static readonly BindableProperty IconColorProperty =
            BindableProperty.Create(nameof(IconColor), typeof(Color), typeof(StatusButton), Color.Default,
                propertyChanged: (bindable, oldValue, newValue) => ((StatusButton)bindable)._icon.TextColor = (Color)newValue);

        public static readonly BindableProperty LabelTextProperty =
            BindableProperty.Create(nameof(LabelText), typeof(string), typeof(StatusButton), null,
                propertyChanged: (bindable, oldValue, newValue) => ((StatusButton)bindable)._label.Text = (string)newValue);

        /// <summary>
        /// The default Gray colours the check mark and the checked border until a status sets its
        /// own colour.
        /// </summary>
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(StatusButton), Color.Gray,
                propertyChanged: (bindable, oldValue, newValue) => ((StatusButton)bindable).UpdateChecked());

        public static readonly BindableProperty IsCheckedIconVisibleProperty =
            BindableProperty.Create(nameof(IsCheckedIconVisible), typeof(bool), typeof(StatusButton), false,
                propertyChanged: (bindable, oldValue, newValue) => ((StatusButton)bindable).UpdateChecked());

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(StatusButton));

        private readonly FontIcon _icon;
        private readonly Label _label;
        private readonly FontIcon _checkedIcon;
        private readonly Frame _frame;

        public StatusButton()
        {
            _icon = new FontIcon { FontSize = 36, HorizontalOptions = LayoutOptions.Center };
            _label = new Label { FontSize = 13, HorizontalTextAlignment = TextAlignment.Center };
            // Created hidden and aligned to the top right; UpdateChecked, not this initializer,
            // decides its visibility and colour.
            _checkedIcon = new FontIcon { Icon = "th-checkmark", FontSize = 16, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start, IsVisible = false };

            // Both children go into the single cell of this grid, so the check mark overlaps the
            // icon and label instead of taking room beside them.
            var layout = new Grid();
            layout.Children.Add(new StackLayout
            {
                Spacing = 6,
                VerticalOptions = LayoutOptions.Center,
                Children = { _icon, _label }
            });
            layout.Children.Add(_checkedIcon);

            // BorderColor here reads the default Gray; the UpdateChecked call at the end of the
            // constructor replaces it with LightGray while the tile is unchecked.
            _frame = new Frame { Padding = 10, HasShadow = false, CornerRadius = 4, BorderColor = BorderColor, BackgroundColor = Color.White, Content = layout };
            Content = _frame;

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (sender, args) =>
            {
                // Command is read once into a local so CanExecute and Execute run on the same
                // instance. LabelText goes in as the parameter, so the command learns from the
                // name which status was tapped; a null LabelText is passed as null.
                var command = Command;
                if (command != null && command.CanExecute(LabelText))
                {
                    command.Execute(LabelText);
                }
            };
            GestureRecognizers.Add(tapGestureRecognizer);
            UpdateChecked();
        }

        public string Icon
        {
            get => (string)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public Color IconColor
        {
            get => (Color)GetValue(IconColorProperty);
            set => SetValue(IconColorProperty, value);
        }

        public string LabelText
        {
            get => (string)GetValue(LabelTextProperty);
            set => SetValue(LabelTextProperty, value);
        }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public bool IsCheckedIconVisible
        {
            get => (bool)GetValue(IsCheckedIconVisibleProperty);
            set => SetValue(IsCheckedIconVisibleProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        /// <summary>
        /// Example: with BorderColor Green and IsCheckedIconVisible true, the check mark and the
        /// border are both green; setting IsCheckedIconVisible to false hides the mark and turns
        /// the border LightGray, while the hidden mark keeps its green text colour.
        /// </summary>
        private void UpdateChecked()
        {
            // The chosen status gets a check mark and a border in its own colour; the others keep
            // a thin neutral border.
            _checkedIcon.IsVisible = IsCheckedIconVisible;
            _checkedIcon.TextColor = BorderColor;
            _frame.BorderColor = IsCheckedIconVisible ? BorderColor : Color.LightGray;
        }
    }
}
