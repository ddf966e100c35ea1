/*
 * Wraps a FloatingLabelEntry so that its text, focus, keyboard and error state follow the bindable
 * properties of the shared control frame. Text travels both ways with change-only guards: bound
 * changes are copied into the entry, typing is copied back, and every accepted change raises
 * TextChanged from the property callback. Focus events update the floating placeholder and raise
 * FocusChanged, in that order; on loss of focus they then run UnfocusedCommand. Keyboard,
 * ExtendedKeyboard and IsFirstLetterCapital all feed UpdateKeyboard, which picks one keyboard from
 * the three. When the control is invalid, its first validation error becomes the entry's error
 * text.
 */
using System;
using System.Windows.Input;
using Fenmetor.BribeTec.Client.Core.Helpers;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    /// <summary>
    /// A text field with validation: a floating-label entry inside the control frame. Text is
    /// two-way; a change made by the user marks the field dirty (IsDirty, two-way) and raises
    /// TextChanged; gaining or losing focus raises FocusChanged, and losing it runs
    /// UnfocusedCommand.
    /// </summary>
    public class ValidatableEntry : ControlView
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(ValidatableEntry), null, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((ValidatableEntry)bindable).OnTextChanged((string)oldValue, (string)newValue));

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(ValidatableEntry), Color.Default,
                propertyChanged: (bindable, oldValue, newValue) => ((ValidatableEntry)bindable)._entry.TextColor = (Color)newValue);

        public static readonly BindableProperty AccentColorProperty =
            BindableProperty.Create(nameof(AccentColor), typeof(Color), typeof(ValidatableEntry), Color.Accent,
                propertyChanged: (bindable, oldValue, newValue) => ((ValidatableEntry)bindable)._entry.AccentColor = (Color)newValue);

        public static readonly BindableProperty KeyboardProperty =
            BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(ValidatableEntry), Keyboard.Default,
                propertyChanged: (bindable, oldValue, newValue) => ((ValidatableEntry)bindable).UpdateKeyboard());

        public static readonly BindableProperty ExtendedKeyboardProperty =
            BindableProperty.Create(nameof(ExtendedKeyboard), typeof(ExtendedKeyboard?), typeof(ValidatableEntry), null,
                propertyChanged: (bindable, oldValue, newValue) => ((ValidatableEntry)bindable).UpdateKeyboard());

        public static readonly BindableProperty IsFirstLetterCapitalProperty =
            BindableProperty.Create(nameof(IsFirstLetterCapital), typeof(bool), typeof(ValidatableEntry), false,
                propertyChanged: (bindable, oldValue, newValue) => ((ValidatableEntry)bindable).UpdateKeyboard());

        /// <summary>
        /// The default int.MaxValue is not pushed, because the callback fires only on change; the
        /// entry keeps its own limit until MaxLength is set.
        /// </summary>
        public static readonly BindableProperty MaxLengthProperty =
            BindableProperty.Create(nameof(MaxLength), typeof(int), typeof(ValidatableEntry), int.MaxValue,
                propertyChanged: (bindable, oldValue, newValue) => ((ValidatableEntry)bindable)._entry.MaxLength = (int)newValue);

        public static readonly BindableProperty IsDirtyProperty =
            BindableProperty.Create(nameof(IsDirty), typeof(bool), typeof(ValidatableEntry), false, BindingMode.TwoWay);

        /// <summary>
        /// Runs with a null parameter after focus is lost, and only once CanExecute(null) allows
        /// it.
        /// </summary>
        public static readonly BindableProperty UnfocusedCommandProperty =
            BindableProperty.Create(nameof(UnfocusedCommand), typeof(ICommand), typeof(ValidatableEntry));

        /// <summary>
        /// Applied as padding of the container around the entry, not of the entry itself.
        /// </summary>
        public static readonly BindableProperty ContentPaddingProperty =
            BindableProperty.Create(nameof(ContentPadding), typeof(Thickness), typeof(ValidatableEntry), default(Thickness),
                propertyChanged: (bindable, oldValue, newValue) => ((ValidatableEntry)bindable)._entryContainer.Padding = (Thickness)newValue);

        public static readonly BindableProperty PlaceholderMarginProperty =
            BindableProperty.Create(nameof(PlaceholderMargin), typeof(Thickness), typeof(ValidatableEntry), default(Thickness),
                propertyChanged: (bindable, oldValue, newValue) => ((ValidatableEntry)bindable).FloatingPlaceholderMargin = (Thickness)newValue);

        private readonly FloatingLabelEntry _entry;
        private readonly ContentView _entryContainer;

        public ValidatableEntry()
        {
            // AccentColor reads the default Color.Accent here; its callback never runs for the
            // default, so the entry gets it only through this initializer.
            _entry = new FloatingLabelEntry { HorizontalOptions = LayoutOptions.FillAndExpand, AccentColor = AccentColor };
            _entryContainer = new ContentView { Content = _entry };
            View = _entryContainer;

            // One handler serves both Focused and Unfocused and tells them apart by the event's
            // IsFocused.
            _entry.TextChanged += Entry_TextChanged;
            _entry.Focused += Entry_FocusChanged;
            _entry.Unfocused += Entry_FocusChanged;

            // Base properties with no callbacks here are forwarded to the entry by name.
            PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == PlaceholderProperty.PropertyName)
                {
                    _entry.Placeholder = Placeholder;
                }
                else if (args.PropertyName == PlaceholderColorProperty.PropertyName)
                {
                    _entry.PlaceholderColor = PlaceholderColor;
                }
                else if (args.PropertyName == IsEnabledProperty.PropertyName)
                {
                    _entry.IsEnabled = IsEnabled;
                }
                else if (args.PropertyName == ErrorsProperty.PropertyName || args.PropertyName == IsValidProperty.PropertyName)
                {
                    // Example: with IsValid false and Errors holding "Required" then "Too short",
                    // the entry shows "Required". With IsValid true, or with no errors, the error
                    // text is cleared to null. Changes to Errors and to IsValid both trigger this,
                    // so the text is right whichever changes last.
                    _entry.ErrorText = IsValid ? null : (Errors != null && Errors.Count > 0 ? Errors[0] : null);
                }
            };
        }

        /// <summary>
        /// Raised for every change of the text, whoever made it, after Text holds the new value.
        /// </summary>
        public event EventHandler<TextChangedEventArgs> TextChanged;

        /// <summary>
        /// Raised from the focus handler before UnfocusedCommand runs, with the entry's own event
        /// arguments, so handlers read IsFocused to tell gain from loss.
        /// </summary>
        public event EventHandler<FocusEventArgs> FocusChanged;

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public Color AccentColor
        {
            get => (Color)GetValue(AccentColorProperty);
            set => SetValue(AccentColorProperty, value);
        }

        public Keyboard Keyboard
        {
            get => (Keyboard)GetValue(KeyboardProperty);
            set => SetValue(KeyboardProperty, value);
        }

        /// <summary>
        /// When set, chooses the keyboard instead of Keyboard.
        /// </summary>
        public ExtendedKeyboard? ExtendedKeyboard
        {
            get => (ExtendedKeyboard?)GetValue(ExtendedKeyboardProperty);
            set => SetValue(ExtendedKeyboardProperty, value);
        }

        public bool IsFirstLetterCapital
        {
            get => (bool)GetValue(IsFirstLetterCapitalProperty);
            set => SetValue(IsFirstLetterCapitalProperty, value);
        }

        public int MaxLength
        {
            get => (int)GetValue(MaxLengthProperty);
            set => SetValue(MaxLengthProperty, value);
        }

        public bool IsDirty
        {
            get => (bool)GetValue(IsDirtyProperty);
            set => SetValue(IsDirtyProperty, value);
        }

        public ICommand UnfocusedCommand
        {
            get => (ICommand)GetValue(UnfocusedCommandProperty);
            set => SetValue(UnfocusedCommandProperty, value);
        }

        public Thickness ContentPadding
        {
            get => (Thickness)GetValue(ContentPaddingProperty);
            set => SetValue(ContentPaddingProperty, value);
        }

        public Thickness PlaceholderMargin
        {
            get => (Thickness)GetValue(PlaceholderMarginProperty);
            set => SetValue(PlaceholderMarginProperty, value);
        }

        /// <summary>
        /// Receives every accepted Text change, whether from the binding or from typing. Trace for
        /// typing "a": the entry's TextChanged sets IsDirty, then Text. This callback then finds
        /// the entry already holding "a" and skips the write. It updates the placeholder and raises
        /// TextChanged with the previous value, so handlers already see IsDirty true.
        /// </summary>
        private void OnTextChanged(string oldValue, string newValue)
        {
            if (_entry.Text != newValue)
            {
                _entry.Text = newValue;
            }

            UpdateFloatingPlaceholder(_entry.IsFocused, string.IsNullOrEmpty(newValue));
            // Raised after the entry holds the new text, with the old and new values taken from
            // the bindable property rather than from the entry.
            TextChanged?.Invoke(this, new TextChangedEventArgs(oldValue, newValue));
        }

        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Typing counts as an edit only while the field has focus; text set from the view
            // model does not make the field dirty.
            if (_entry.IsFocused && !IsDirty)
            {
                IsDirty = true;
            }

            // Only a differing value is written back; when the change came from OnTextChanged the
            // values match and the round trip ends here.
            if (Text != e.NewTextValue)
            {
                Text = e.NewTextValue;
            }
        }

        private void Entry_FocusChanged(object sender, FocusEventArgs e)
        {
            UpdateFloatingPlaceholder(e.IsFocused, string.IsNullOrEmpty(Text));
            FocusChanged?.Invoke(this, e);

            if (!e.IsFocused)
            {
                var command = UnfocusedCommand;
                // The command is read once and tested with the same null parameter it is run with;
                // it runs after the FocusChanged handlers.
                if (command != null && command.CanExecute(null))
                {
                    command.Execute(null);
                }
            }
        }

        private void UpdateKeyboard()
        {
            // Example: a set ExtendedKeyboard wins over the other two. With it null and
            // IsFirstLetterCapital true, a sentence-capitalising keyboard is created and Keyboard
            // is ignored. With both unset, Keyboard itself is used.
            if (ExtendedKeyboard.HasValue)
            {
                _entry.ExtendedKeyboard = ExtendedKeyboard.Value;
            }
            else
            {
                _entry.Keyboard = IsFirstLetterCapital ? Keyboard.Create(KeyboardFlags.CapitalizeSentence) : Keyboard;
            }
        }
    }
}
