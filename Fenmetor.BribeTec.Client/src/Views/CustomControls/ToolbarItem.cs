/*
 * Draws one toolbar button and keeps its enabled look in step with both IsEnabled and the bound
 * command's CanExecute. Text and Icon each show their view only when non-empty, so an item can be
 * icon-only, caption-only or both. The colour state is worked out in one place, UpdateState, which
 * runs from the constructor, the colour properties, IsEnabled changes, command replacement and the
 * command's CanExecuteChanged. The same IsActive test that picks the colours also gates the tap,
 * so an item drawn as disabled does not run its command.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    /// <summary>
    /// A button of the bottom toolbar: an icon over a caption, both in Color. A tap runs Command.
    /// While the item is disabled (IsEnabled is false or the command cannot run) the icon and
    /// caption turn DisabledColor over DisabledBackgroundColor, and taps do nothing.
    /// </summary>
    public class ToolbarItem : ContentView
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(ToolbarItem), null,
                propertyChanged: (bindable, oldValue, newValue) => ((ToolbarItem)bindable).UpdateText());

        public static readonly BindableProperty IconProperty =
            BindableProperty.Create(nameof(Icon), typeof(string), typeof(ToolbarItem), null,
                propertyChanged: (bindable, oldValue, newValue) => ((ToolbarItem)bindable).UpdateIcon());

        /// <summary>
        /// All three colour properties repaint through UpdateState, because the colour shown
        /// depends on whether the item is active.
        /// </summary>
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(ToolbarItem), Color.Default,
                propertyChanged: (bindable, oldValue, newValue) => ((ToolbarItem)bindable).UpdateState());

        public static readonly BindableProperty DisabledColorProperty =
            BindableProperty.Create(nameof(DisabledColor), typeof(Color), typeof(ToolbarItem), Color.Gray,
                propertyChanged: (bindable, oldValue, newValue) => ((ToolbarItem)bindable).UpdateState());

        public static readonly BindableProperty DisabledBackgroundColorProperty =
            BindableProperty.Create(nameof(DisabledBackgroundColor), typeof(Color), typeof(ToolbarItem), Color.Transparent,
                propertyChanged: (bindable, oldValue, newValue) => ((ToolbarItem)bindable).UpdateState());

        public static readonly BindableProperty FontFamilyProperty =
            BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(ToolbarItem), null,
                propertyChanged: (bindable, oldValue, newValue) => ((ToolbarItem)bindable)._label.FontFamily = (string)newValue);

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ToolbarItem), null,
                propertyChanged: OnCommandChanged);

        private readonly FontIcon _icon;
        private readonly Label _label;
        private readonly Grid _container;

        public ToolbarItem()
        {
            // Input-transparent like the caption, so a touch on either falls through to the item
            // and reaches its tap recognizer. Both views start hidden until Text or Icon is set.
            _icon = new FontIcon { FontSize = 22, HorizontalOptions = LayoutOptions.Center, IsVisible = false, InputTransparent = true };
            _label = new Label
            {
                FontSize = 12,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                MaxLines = 2,
                IsVisible = false,
                InputTransparent = true
            };
            _container = new Grid { Padding = new Thickness(8, 6) };
            _container.Children.Add(new StackLayout
            {
                Spacing = 2,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Children = { _icon, _label }
            });
            Content = _container;

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (sender, args) =>
            {
                // Checked again at tap time, because CanExecute may have turned false since the
                // colours were last updated. Execute always gets null, matching the null passed to
                // CanExecute.
                if (IsActive)
                {
                    Command?.Execute(null);
                }
            };
            GestureRecognizers.Add(tapGestureRecognizer);

            // IsEnabled belongs to the base view and has no callback here, so its changes are
            // caught by name through PropertyChanged.
            PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == IsEnabledProperty.PropertyName)
                {
                    UpdateState();
                }
            };

            UpdateState();
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string Icon
        {
            get => (string)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public Color DisabledColor
        {
            get => (Color)GetValue(DisabledColorProperty);
            set => SetValue(DisabledColorProperty, value);
        }

        public Color DisabledBackgroundColor
        {
            get => (Color)GetValue(DisabledBackgroundColorProperty);
            set => SetValue(DisabledBackgroundColorProperty, value);
        }

        public string FontFamily
        {
            get => (string)GetValue(FontFamilyProperty);
            set => SetValue(FontFamilyProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        /// <summary>
        /// Whether a tap runs the command now.
        /// </summary>
        private bool IsActive => IsEnabled && (Command?.CanExecute(null) ?? true);

        /// <summary>
        /// Unhooks the old command before hooking the new one, so only the current command can
        /// repaint the item; a hooked command keeps a reference to this item until it is replaced.
        /// A null on either side is skipped by the pattern tests. The state is then recomputed at
        /// once, because the new command's CanExecute may differ from the old one's.
        /// </summary>
        private static void OnCommandChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var item = (ToolbarItem)bindable;
            if (oldValue is ICommand oldCommand)
            {
                oldCommand.CanExecuteChanged -= item.Command_CanExecuteChanged;
            }

            if (newValue is ICommand newCommand)
            {
                newCommand.CanExecuteChanged += item.Command_CanExecuteChanged;
            }

            item.UpdateState();
        }

        private void Command_CanExecuteChanged(object sender, EventArgs e)
        {
            // Commands may report from a worker thread.
            Device.BeginInvokeOnMainThread(UpdateState);
        }

        private void UpdateText()
        {
            _label.Text = Text;
            // Hidden when null or empty, so the stack reserves no room for it and an icon-only
            // item stays centred.
            _label.IsVisible = !string.IsNullOrEmpty(Text);
        }

        private void UpdateIcon()
        {
            _icon.Icon = Icon;
            _icon.IsVisible = !string.IsNullOrEmpty(Icon);
        }

        private void UpdateState()
        {
            // Returns early when called before the constructor has built the container, because
            // the container and both child views are needed below.
            if (_container == null)
            {
                return;
            }

            var isActive = IsActive;
            // Example: with Color White, DisabledColor Gray and a command whose CanExecute is
            // false, the icon and caption turn grey over DisabledBackgroundColor, which is
            // Transparent by default. Once CanExecute turns true, both go White over a transparent
            // background.
            var color = isActive ? Color : DisabledColor;
            _icon.TextColor = color;
            _label.TextColor = color;

            // The item's own background stays; the disabled background is laid over it.
            _container.BackgroundColor = isActive ? Color.Transparent : DisabledBackgroundColor;
        }
    }
}
