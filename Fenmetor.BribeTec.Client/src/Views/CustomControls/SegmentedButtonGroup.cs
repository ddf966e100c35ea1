/*
 * Keeps the segments in an observable list and rebuilds the whole grid on every change to it, one
 * star-width column per segment, then recolours them. Colours depend on SelectedIndex, OnColor and
 * OffColor, and a change to any of the three recolours every segment. A tap finds the segment's
 * position in the list, makes it SelectedIndex and runs the command stored for that position. The
 * border colour fills the frame, its one-unit padding and the grid, so it forms both the outline
 * and the dividers.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Input;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    /// <summary>
    /// A row of segments of equal width inside a rounded border, one of them selected. The
    /// selected segment is filled with OnColor and its caption drawn in OffColor; the others the
    /// other way round. A tap selects the segment (SelectedIndex is two-way) and runs the command
    /// set for it with SetButtonCommand.
    /// </summary>
    [ContentProperty(nameof(SegmentedButtons))]
    public class SegmentedButtonGroup : ContentView
    {
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SegmentedButtonGroup), 0, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((SegmentedButtonGroup)bindable).SetSelectedIndex());

        public static readonly BindableProperty OnColorProperty =
            BindableProperty.Create(nameof(OnColor), typeof(Color), typeof(SegmentedButtonGroup), Color.Accent,
                propertyChanged: (bindable, oldValue, newValue) => ((SegmentedButtonGroup)bindable).SetSelectedIndex());

        public static readonly BindableProperty OffColorProperty =
            BindableProperty.Create(nameof(OffColor), typeof(Color), typeof(SegmentedButtonGroup), Color.White,
                propertyChanged: (bindable, oldValue, newValue) => ((SegmentedButtonGroup)bindable).SetSelectedIndex());

        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(SegmentedButtonGroup), Color.Accent,
                propertyChanged: OnBorderColorChanged);

        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(SegmentedButtonGroup), 0f,
                propertyChanged: (bindable, oldValue, newValue) => ((SegmentedButtonGroup)bindable)._frame.CornerRadius = (float)newValue);

        public static readonly BindableProperty LabelStyleProperty =
            BindableProperty.Create(nameof(LabelStyle), typeof(Style), typeof(SegmentedButtonGroup), null,
                propertyChanged: (bindable, oldValue, newValue) => ((SegmentedButtonGroup)bindable).BuildSegments());

        private readonly ObservableCollection<SegmentedButton> _segmentedButtons = new ObservableCollection<SegmentedButton>();
        /// <summary>
        /// Commands are keyed by position, not by segment, so moving or removing segments leaves
        /// each command with whatever segment then sits at its index.
        /// </summary>
        private readonly Dictionary<int, ICommand> _buttonCommands = new Dictionary<int, ICommand>();
        private readonly Frame _frame;
        private readonly Grid _grid;

        public SegmentedButtonGroup()
        {
            // The grid's background shows through the one-unit gaps between the segments as
            // dividers in the border colour.
            _grid = new Grid { ColumnSpacing = 1, RowSpacing = 0, BackgroundColor = BorderColor };
            // These initial values come from the BorderColor and CornerRadius defaults, since a
            // bindable default never runs the change callbacks.
            _frame = new Frame
            {
                Padding = new Thickness(1),
                HasShadow = false,
                IsClippedToBounds = true,
                BorderColor = BorderColor,
                BackgroundColor = BorderColor,
                CornerRadius = CornerRadius,
                Content = _grid
            };
            Content = _frame;

            // Each added segment, as from XAML content, rebuilds the grid; five segments give five
            // rebuilds.
            _segmentedButtons.CollectionChanged += (sender, args) => BuildSegments();
        }

        /// <summary>
        /// This is the content property, so segments written inside the group in XAML land in this
        /// list.
        /// </summary>
        public IList<SegmentedButton> SegmentedButtons => _segmentedButtons;

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public Color OnColor
        {
            get => (Color)GetValue(OnColorProperty);
            set => SetValue(OnColorProperty, value);
        }

        public Color OffColor
        {
            get => (Color)GetValue(OffColorProperty);
            set => SetValue(OffColorProperty, value);
        }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public float CornerRadius
        {
            get => (float)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        /// <summary>
        /// Applied to the caption of every segment.
        /// </summary>
        public Style LabelStyle
        {
            get => (Style)GetValue(LabelStyleProperty);
            set => SetValue(LabelStyleProperty, value);
        }

        /// <summary>
        /// The command run when the segment at the index is tapped.
        /// </summary>
        public void SetButtonCommand(int index, ICommand command)
        {
            // Setting an index again replaces its command; the index needs no segment yet.
            _buttonCommands[index] = command;
        }

        /// <summary>
        /// Colours the segments for the current SelectedIndex again, for instance after the colour
        /// resources have changed.
        /// </summary>
        public void SetSelectedIndex()
        {
            // Nothing is coloured until the constructor has built the grid.
            if (_grid == null)
            {
                return;
            }

            for (var index = 0; index < _segmentedButtons.Count; index++)
            {
                var button = _segmentedButtons[index];
                // With three segments and SelectedIndex 1, segment 1 gets an OnColor fill with
                // OffColor text, and segments 0 and 2 the reverse; an index outside the list
                // leaves every segment unselected.
                var isSelected = index == SelectedIndex;
                button.BackgroundColor = isSelected ? OnColor : OffColor;
                button.Label.TextColor = isSelected ? OffColor : OnColor;
            }
        }

        private void BuildSegments()
        {
            if (_grid == null)
            {
                return;
            }

            // Everything is rebuilt from the list, so no stale columns or children remain.
            _grid.Children.Clear();
            _grid.ColumnDefinitions.Clear();

            for (var index = 0; index < _segmentedButtons.Count; index++)
            {
                var button = _segmentedButtons[index];
                // A null style leaves each caption with the style it already had.
                if (LabelStyle != null)
                {
                    button.Label.Style = LabelStyle;
                }

                // A font size set on the segment wins over the group's label style.
                if (button.FontSize > 0)
                {
                    button.Label.FontSize = button.FontSize;
                }

                // The recognizer is added only to a segment with none, so rebuilding does not
                // stack tap handlers; a segment that already carries any recognizer gets none from
                // here.
                if (button.GestureRecognizers.Count == 0)
                {
                    var tapGestureRecognizer = new TapGestureRecognizer();
                    tapGestureRecognizer.Tapped += Segment_Tapped;
                    button.GestureRecognizers.Add(tapGestureRecognizer);
                }

                _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // Column index, row 0.
                _grid.Children.Add(button, index, 0);
            }

            SetSelectedIndex();
        }

        private void Segment_Tapped(object sender, System.EventArgs e)
        {
            // The sender is the tapped segment; one no longer in the list gives -1 and is ignored.
            var index = _segmentedButtons.IndexOf(sender as SegmentedButton);
            if (index < 0)
            {
                return;
            }

            // Tapping the selected segment again changes no colours, as the property callback runs
            // only on a change, but its command still runs.
            SelectedIndex = index;

            // The command runs with a null parameter only when one was set for this index and
            // CanExecute allows it.
            if (_buttonCommands.TryGetValue(index, out var command) && command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
        }

        /// <summary>
        /// All three surfaces take the border colour so that the outline and the dividers match.
        /// </summary>
        private static void OnBorderColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var group = (SegmentedButtonGroup)bindable;
            group._frame.BorderColor = (Color)newValue;
            group._frame.BackgroundColor = (Color)newValue;
            group._grid.BackgroundColor = (Color)newValue;
        }
    }
}
