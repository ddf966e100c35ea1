/*
 * Wraps a multi-line Editor so that its text, focus and validity drive the shared control frame.
 * Text is kept in step both ways: a bound change is copied into the editor, and the editor's
 * TextChanged copies typing back. Each side writes only when the values differ, so the pair
 * settles after one round. Focus changes and validity changes both end in UpdateUnderline, which
 * picks the underline colour from IsValid, focus and the colours. Base properties without
 * callbacks are tracked through a PropertyChanged handler in the constructor.
 */
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    /// <summary>
    /// A multi-line text field with validation: an editor that grows with its text inside the
    /// control frame. Text is two-way; a change made by the user marks the field dirty (IsDirty,
    /// two-way). The placeholder is shown in the editor while it is empty and floats above it
    /// otherwise.
    /// </summary>
    public class ValidatableEditor : ControlView
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(ValidatableEditor), null, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((ValidatableEditor)bindable).OnTextChanged((string)newValue));

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(ValidatableEditor), Color.Default,
                propertyChanged: (bindable, oldValue, newValue) => ((ValidatableEditor)bindable)._editor.TextColor = (Color)newValue);

        public static readonly BindableProperty AccentColorProperty =
            BindableProperty.Create(nameof(AccentColor), typeof(Color), typeof(ValidatableEditor), Color.Accent,
                propertyChanged: (bindable, oldValue, newValue) => ((ValidatableEditor)bindable).UpdateUnderline());

        /// <summary>
        /// Set to true by typing and never cleared here, so resetting it is left to the two-way
        /// binding.
        /// </summary>
        public static readonly BindableProperty IsDirtyProperty =
            BindableProperty.Create(nameof(IsDirty), typeof(bool), typeof(ValidatableEditor), false, BindingMode.TwoWay);

        private readonly Editor _editor;
        private readonly BoxView _underline;

        public ValidatableEditor()
        {
            _editor = new Editor { AutoSize = EditorAutoSizeOption.TextChanges, HorizontalOptions = LayoutOptions.FillAndExpand };
            // Starts in the current placeholder colour; UpdateUnderline takes over once focus,
            // validity or the colours change.
            _underline = new BoxView { HeightRequest = 1, Color = PlaceholderColor };
            View = new StackLayout { Spacing = 0, Children = { _editor, _underline } };

            _editor.TextChanged += Editor_TextChanged;
            _editor.Focused += (sender, args) => UpdateFocus();
            _editor.Unfocused += (sender, args) => UpdateFocus();

            // Base properties of the control have no callbacks here, so this handler forwards them
            // to the editor or recolours the underline.
            PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == PlaceholderProperty.PropertyName)
                {
                    _editor.Placeholder = Placeholder;
                }
                else if (args.PropertyName == PlaceholderColorProperty.PropertyName)
                {
                    _editor.PlaceholderColor = PlaceholderColor;
                    UpdateUnderline();
                }
                else if (args.PropertyName == IsEnabledProperty.PropertyName)
                {
                    _editor.IsEnabled = IsEnabled;
                }
                else if (args.PropertyName == IsValidProperty.PropertyName)
                {
                    UpdateUnderline();
                }
            };
        }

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

        public bool IsDirty
        {
            get => (bool)GetValue(IsDirtyProperty);
            set => SetValue(IsDirtyProperty, value);
        }

        /// <summary>
        /// Trace: the view model sets Text to "abc" while the editor holds something else, so the
        /// editor is overwritten, which raises its TextChanged. There, Text already equals "abc",
        /// so nothing is set back and the round trip stops. Without the inequality checks, each
        /// side would keep setting the other.
        /// </summary>
        private void OnTextChanged(string newValue)
        {
            if (_editor.Text != newValue)
            {
                _editor.Text = newValue;
            }

            // The floating placeholder is recomputed on every text change, using the editor's
            // current focus and whether the new text is empty.
            UpdateFloatingPlaceholder(_editor.IsFocused, string.IsNullOrEmpty(newValue));
        }

        private void Editor_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only typing (the editor has focus) makes the field dirty.
            if (_editor.IsFocused && !IsDirty)
            {
                IsDirty = true;
            }

            // Copies typing back to the bindable Text; the comparison ends the round trip when the
            // change came from OnTextChanged.
            if (Text != e.NewTextValue)
            {
                Text = e.NewTextValue;
            }
        }

        private void UpdateFocus()
        {
            // Runs on both gaining and losing focus, and reads focus from the editor rather than
            // from event arguments.
            UpdateFloatingPlaceholder(_editor.IsFocused, string.IsNullOrEmpty(Text));
            UpdateUnderline();
        }

        private void UpdateUnderline()
        {
            // AccentColor's callback can run before the constructor has created the underline;
            // this check skips that call. IsValid is tested first, so an invalid field that has
            // focus is still red.
            if (_underline == null)
            {
                return;
            }

            // Red while invalid, the accent colour while focused, else the placeholder colour.
            _underline.Color = !IsValid ? Color.Red : _editor.IsFocused ? AccentColor : PlaceholderColor;
        }
    }
}
