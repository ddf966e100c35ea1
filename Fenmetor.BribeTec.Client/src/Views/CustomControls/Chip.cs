/*
 * Shows a short text in a rounded frame next to a cross icon; tapping the cross, not the rest of
 * the chip, runs RemoveCommand with CommandParameter when the command allows it. Text reaches the
 * label through the property's change callback, while the command and its parameter are read only
 * at tap time.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    /// <summary>
    /// A rounded tag showing an applied filter, with a cross that runs RemoveCommand with
    /// CommandParameter (the filter it stands for).
    /// </summary>
    public class Chip : ContentView
    {
        /// <summary>
        /// The callback copies each new value into the label; the null default never triggers it,
        /// so the label starts empty.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(Chip), null,
                propertyChanged: (bindable, oldValue, newValue) => ((Chip)bindable)._label.Text = (string)newValue);

        public static readonly BindableProperty RemoveCommandProperty =
            BindableProperty.Create(nameof(RemoveCommand), typeof(ICommand), typeof(Chip));

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(Chip));

        private readonly Label _label;

        public Chip()
        {
            _label = new Label { FontSize = 13, VerticalTextAlignment = TextAlignment.Center, LineBreakMode = LineBreakMode.TailTruncation };
            var removeIcon = new FontIcon { Icon = "thl-cross", FontSize = 12, VerticalOptions = LayoutOptions.Center, AutomationId = "RemoveChip" };

            var removeTap = new TapGestureRecognizer();
            // RemoveCommand and CommandParameter are read when the tap happens, so rebinding
            // either after construction takes effect at the next tap; a null command or a
            // CanExecute of false makes the tap do nothing.
            removeTap.Tapped += (sender, args) =>
            {
                var command = RemoveCommand;
                if (command != null && command.CanExecute(CommandParameter))
                {
                    command.Execute(CommandParameter);
                }
            };
            removeIcon.GestureRecognizers.Add(removeTap);

            // HorizontalOptions Start keeps the frame as wide as its text and cross rather than
            // stretching across the parent.
            Content = new Frame
            {
                Padding = new Thickness(10, 4),
                CornerRadius = 12,
                HasShadow = false,
                BackgroundColor = Color.FromHex("#E8E8E8"),
                HorizontalOptions = LayoutOptions.Start,
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 6,
                    Children = { _label, removeIcon }
                }
            };
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public ICommand RemoveCommand
        {
            get => (ICommand)GetValue(RemoveCommandProperty);
            set => SetValue(RemoveCommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }
    }
}
