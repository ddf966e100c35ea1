/*
 * Wraps a borderless entry and a magnifier icon in a bordered frame and copies its own bindable
 * properties onto them. Text is kept equal in both directions between the control and the inner
 * entry, and each side writes only when the values differ, so the two change handlers stop after
 * one round. Each typed change cancels the search still waiting and may start a new one, so only
 * the last of a quick run of keystrokes reaches SearchCommand.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    /// <summary>
    /// A search box: a bordered entry with a search icon. Typing runs SearchCommand with the text
    /// once the text has stayed unchanged for Delay milliseconds and is at least MinimumLength
    /// characters long, or has been cleared. The return key runs ReturnCommand at once.
    /// </summary>
    public class SearchEntry : ContentView
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(SearchEntry), null, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((SearchEntry)bindable).OnTextChanged((string)newValue));

        public static readonly BindableProperty PlaceholderProperty =
            BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(SearchEntry), null,
                propertyChanged: (bindable, oldValue, newValue) => ((SearchEntry)bindable)._entry.Placeholder = (string)newValue);

        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(SearchEntry), Color.Gray,
                propertyChanged: OnBorderColorChanged);

        public static readonly BindableProperty KeyboardProperty =
            BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(SearchEntry), Keyboard.Default,
                propertyChanged: (bindable, oldValue, newValue) => ((SearchEntry)bindable)._entry.Keyboard = (Keyboard)newValue);

        public static readonly BindableProperty DelayProperty =
            BindableProperty.Create(nameof(Delay), typeof(int), typeof(SearchEntry), 0);

        public static readonly BindableProperty MinimumLengthProperty =
            BindableProperty.Create(nameof(MinimumLength), typeof(int), typeof(SearchEntry), 0);

        public static readonly BindableProperty SearchCommandProperty =
            BindableProperty.Create(nameof(SearchCommand), typeof(ICommand), typeof(SearchEntry));

        public static readonly BindableProperty ReturnCommandProperty =
            BindableProperty.Create(nameof(ReturnCommand), typeof(ICommand), typeof(SearchEntry));

        /// <summary>
        /// The inner views are built in the constructor, and the property callbacks write to them
        /// directly.
        /// </summary>
        private readonly EntryWithoutBorder _entry;
        private readonly FontIcon _searchIcon;
        private readonly Frame _frame;
        /// <summary>
        /// Token source of the newest search waiting out its delay; each typed change cancels it
        /// first.
        /// </summary>
        private CancellationTokenSource _pendingSearch;

        public SearchEntry()
        {
            _entry = new EntryWithoutBorder
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                ReturnType = ReturnType.Search
            };
            // Colours read from BorderColor here take its default, Gray, because a bindable
            // default never runs the change callback that copies the colour later.
            _searchIcon = new FontIcon
            {
                Icon = "thl-magnifier",
                FontSize = 18,
                VerticalOptions = LayoutOptions.Center,
                TextColor = BorderColor,
                InputTransparent = true
            };
            _frame = new Frame
            {
                Padding = new Thickness(8, 0),
                HasShadow = false,
                CornerRadius = 4,
                BorderColor = BorderColor,
                BackgroundColor = Color.Transparent,
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 6,
                    Children = { _searchIcon, _entry }
                }
            };
            Content = _frame;

            // Typing pushes the entry's text into Text, which runs OnTextChanged; the check skips
            // the write when Text already holds the value.
            _entry.TextChanged += (sender, args) =>
            {
                if (Text != args.NewTextValue)
                {
                    Text = args.NewTextValue;
                }
            };
            // The return key runs ReturnCommand with the current text at once, without the delay
            // or the length rule, and leaves any waiting search in place.
            _entry.Completed += (sender, args) => Execute(ReturnCommand, Text);

            // The inner entry follows the control's IsEnabled.
            PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == IsEnabledProperty.PropertyName)
                {
                    _entry.IsEnabled = IsEnabled;
                }
            };
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public Keyboard Keyboard
        {
            get => (Keyboard)GetValue(KeyboardProperty);
            set => SetValue(KeyboardProperty, value);
        }

        /// <summary>
        /// Milliseconds the text must stay unchanged before SearchCommand runs; 0 runs it at once.
        /// </summary>
        public int Delay
        {
            get => (int)GetValue(DelayProperty);
            set => SetValue(DelayProperty, value);
        }

        public int MinimumLength
        {
            get => (int)GetValue(MinimumLengthProperty);
            set => SetValue(MinimumLengthProperty, value);
        }

        public ICommand SearchCommand
        {
            get => (ICommand)GetValue(SearchCommandProperty);
            set => SetValue(SearchCommandProperty, value);
        }

        public ICommand ReturnCommand
        {
            get => (ICommand)GetValue(ReturnCommandProperty);
            set => SetValue(ReturnCommandProperty, value);
        }

        /// <summary>
        /// Takes the focus from the text field, which closes the keyboard.
        /// </summary>
        public void UnfocusTextEntry()
        {
            _entry.Unfocus();
        }

        private async void OnTextChanged(string text)
        {
            // Text set from outside reaches the field here; the entry's TextChanged then finds
            // Text equal and stops.
            if (_entry.Text != text)
            {
                _entry.Text = text;
            }

            // Only user input starts a search; a text set from the view model while the field is
            // not being typed in does not.
            if (!_entry.IsFocused)
            {
                return;
            }

            // Cancelled before the length check, so a change too short to search also drops the
            // search started by the previous keystroke.
            _pendingSearch?.Cancel();
            // Empty text passes, so clearing the box still runs SearchCommand. With MinimumLength
            // 3, typing "a" and "ab" returns here, while "abc" goes on.
            if (!string.IsNullOrEmpty(text) && text.Length < MinimumLength)
            {
                return;
            }

            // The local copy keeps this call's own source; after the wait, _pendingSearch may
            // already hold a newer one.
            var pendingSearch = _pendingSearch = new CancellationTokenSource();
            if (Delay > 0)
            {
                try
                {
                    // With Delay 300, typing "abcd" 100 ms after "abc" cancels this wait, the
                    // catch returns, and only the call for "abcd" can search. ConfigureAwait(true)
                    // resumes on the captured context, where the text change came from.
                    await Task.Delay(Delay, pendingSearch.Token).ConfigureAwait(true);
                }
                catch (TaskCanceledException)
                {
                    return;
                }
            }

            // Catches a cancel that arrives after the wait has ended but before this continuation
            // runs.
            if (!pendingSearch.IsCancellationRequested)
            {
                Execute(SearchCommand, text);
            }
        }

        /// <summary>
        /// Shared by both commands: a null command, or one whose CanExecute refuses the text, is
        /// skipped.
        /// </summary>
        private static void Execute(ICommand command, string text)
        {
            if (command != null && command.CanExecute(text))
            {
                command.Execute(text);
            }
        }

        /// <summary>
        /// The frame border and the icon always share one colour.
        /// </summary>
        private static void OnBorderColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var searchEntry = (SearchEntry)bindable;
            searchEntry._frame.BorderColor = (Color)newValue;
            searchEntry._searchIcon.TextColor = (Color)newValue;
        }
    }
}
