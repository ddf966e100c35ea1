// Stand-in for the XamForms.Controls.Calendar package (not served here): a month calendar. A title
// row (left arrow, month and year, right arrow), a row of weekday names and six weeks of day
// buttons. Tapping a day selects it, the arrows move StartDate by a month. MinDate, MaxDate and
// special dates that are not selectable disable their days. A change of any property redraws
// the days, and ForceRedraw rebuilds them.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace XamForms.Controls
{
    public class Calendar : ContentView
    {
        private const int DaysShown = 42;

        private readonly Grid _weekdays = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
        private readonly Grid _days = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
        private readonly List<Button> _dayButtons = new List<Button>();
        private readonly DateTime[] _shownDates = new DateTime[DaysShown];
        private SelectionMode _selectionMode = SelectionMode.Single;
        private LayoutOptions _itemHorizontalOptions = LayoutOptions.Fill;

        public Calendar()
        {
            TitleLeftArrow = new Button { Text = "<" };
            TitleRightArrow = new Button { Text = ">" };
            TitleLabel = new Label { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center };
            TitleLeftArrow.Clicked += (s, e) => MoveMonth(-1);
            TitleRightArrow.Clicked += (s, e) => MoveMonth(1);
            MonthNavigationLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { TitleLeftArrow, TitleLabel, TitleRightArrow }
            };

            for (var column = 0; column < 7; column++)
            {
                _weekdays.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                _days.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                _weekdays.Children.Add(new Label { HorizontalTextAlignment = TextAlignment.Center }, column, 0);
            }

            ForceRedraw();
            Content = new StackLayout { Spacing = 0, Children = { MonthNavigationLayout, _weekdays, _days } };
        }

        #region bindable properties

        public static readonly BindableProperty StartDateProperty = BindableProperty.Create(nameof(StartDate), typeof(DateTime), typeof(Calendar),
            defaultValueCreator: b => DateTime.Today,
            propertyChanged: (b, o, n) => { ((Calendar)b).DisplayDate = (DateTime)n; ((Calendar)b).Redraw(); });

        public static readonly BindableProperty DisplayDateProperty = BindableProperty.Create(nameof(DisplayDate), typeof(DateTime), typeof(Calendar),
            defaultValueCreator: b => ((Calendar)b).StartDate, defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((Calendar)b).StartDate = (DateTime)n);

        public static readonly BindableProperty StartDayProperty = Create(nameof(StartDay), DayOfWeek.Sunday);

        public static readonly BindableProperty SelectedDateProperty = BindableProperty.Create(nameof(SelectedDate), typeof(DateTime?), typeof(Calendar),
            null, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((Calendar)b).OnSelectedDateChanged((DateTime?)n));

        public static readonly BindableProperty SelectedDatesProperty = BindableProperty.Create(nameof(SelectedDates), typeof(List<DateTime>), typeof(Calendar),
            defaultValueCreator: b => new List<DateTime>(), propertyChanged: (b, o, n) => ((Calendar)b).Redraw());

        public static readonly BindableProperty SpecialDatesProperty = BindableProperty.Create(nameof(SpecialDates), typeof(ICollection<SpecialDate>), typeof(Calendar),
            defaultValueCreator: b => new List<SpecialDate>(), propertyChanged: (b, o, n) => ((Calendar)b).OnSpecialDatesChanged(o, n));

        public static readonly BindableProperty MinDateProperty = Create<DateTime?>(nameof(MinDate), null);
        public static readonly BindableProperty MaxDateProperty = Create<DateTime?>(nameof(MaxDate), null);
        public static readonly BindableProperty MinimumDateProperty = BindableProperty.Create(nameof(MinimumDate), typeof(DateTime?), typeof(Calendar),
            propertyChanged: (b, o, n) => ((Calendar)b).MinDate = (DateTime?)n);
        public static readonly BindableProperty MaximumDateProperty = BindableProperty.Create(nameof(MaximumDate), typeof(DateTime?), typeof(Calendar),
            propertyChanged: (b, o, n) => ((Calendar)b).MaxDate = (DateTime?)n);
        public static readonly BindableProperty MultiSelectDatesProperty = Create(nameof(MultiSelectDates), false);
        public static readonly BindableProperty SelectionChangedCommandProperty = BindableProperty.Create(nameof(SelectionChangedCommand), typeof(ICommand), typeof(Calendar));

        public static readonly BindableProperty BorderColorProperty = Create(nameof(BorderColor), Color.LightGray);
        public static readonly BindableProperty BorderWidthProperty = Create(nameof(BorderWidth), 1d);
        public static readonly BindableProperty OuterBorderWidthProperty = Create(nameof(OuterBorderWidth), 1d);

        public static readonly BindableProperty DatesTextColorProperty = Create(nameof(DatesTextColor), Color.Black);
        public static readonly BindableProperty DatesFontSizeProperty = Create(nameof(DatesFontSize), 14d);
        public static readonly BindableProperty DatesFontAttributesProperty = Create(nameof(DatesFontAttributes), FontAttributes.None);
        public static readonly BindableProperty DatesTextColorOutsideMonthProperty = Create(nameof(DatesTextColorOutsideMonth), Color.Gray);
        public static readonly BindableProperty DatesFontAttributesOutsideMonthProperty = Create(nameof(DatesFontAttributesOutsideMonth), FontAttributes.None);

        public static readonly BindableProperty SelectedBackgroundColorProperty = Create(nameof(SelectedBackgroundColor), Color.DodgerBlue);
        public static readonly BindableProperty SelectedBorderColorProperty = Create(nameof(SelectedBorderColor), Color.DodgerBlue);
        public static readonly BindableProperty SelectedBorderWidthProperty = Create(nameof(SelectedBorderWidth), 1d);
        public static readonly BindableProperty SelectedTextColorProperty = Create(nameof(SelectedTextColor), Color.White);
        public static readonly BindableProperty SelectedFontSizeProperty = Create(nameof(SelectedFontSize), 14d);
        public static readonly BindableProperty SelectedFontAttributesProperty = Create(nameof(SelectedFontAttributes), FontAttributes.Bold);

        public static readonly BindableProperty DisabledBackgroundColorProperty = Create(nameof(DisabledBackgroundColor), Color.White);
        public static readonly BindableProperty DisabledBorderColorProperty = Create(nameof(DisabledBorderColor), Color.LightGray);
        public static readonly BindableProperty DisabledBorderWidthProperty = Create(nameof(DisabledBorderWidth), 1d);
        public static readonly BindableProperty DisabledTextColorProperty = Create(nameof(DisabledTextColor), Color.LightGray);
        public static readonly BindableProperty DisabledFontSizeProperty = Create(nameof(DisabledFontSize), 14d);
        public static readonly BindableProperty DisabledFontAttributesProperty = Create(nameof(DisabledFontAttributes), FontAttributes.None);

        public static readonly BindableProperty WeekdaysTextColorProperty = Create(nameof(WeekdaysTextColor), Color.Gray);
        public static readonly BindableProperty WeekdaysFontSizeProperty = Create(nameof(WeekdaysFontSize), 14d);

        public static readonly BindableProperty TitleLabelTextColorProperty = Create(nameof(TitleLabelTextColor), Color.Black);
        public static readonly BindableProperty TitleLabelFontSizeProperty = Create(nameof(TitleLabelFontSize), 20d);
        public static readonly BindableProperty TitleLabelFontAttributesProperty = Create(nameof(TitleLabelFontAttributes), FontAttributes.Bold);

        /// <summary>A property whose change redraws the days.</summary>
        private static BindableProperty Create<T>(string name, T defaultValue) =>
            BindableProperty.Create(name, typeof(T), typeof(Calendar), defaultValue, propertyChanged: (b, o, n) => ((Calendar)b).Redraw());

        #endregion

        /// <summary>A day of the month shown; the calendar shows the whole month.</summary>
        public DateTime StartDate { get => (DateTime)GetValue(StartDateProperty); set => SetValue(StartDateProperty, value); }

        /// <summary>StartDate under another name; either follows the other.</summary>
        public DateTime DisplayDate { get => (DateTime)GetValue(DisplayDateProperty); set => SetValue(DisplayDateProperty, value); }

        /// <summary>The first day of each week shown.</summary>
        public DayOfWeek StartDay { get => (DayOfWeek)GetValue(StartDayProperty); set => SetValue(StartDayProperty, value); }

        /// <summary>The day tapped last, or set from outside; it is added to SelectedDates.</summary>
        public DateTime? SelectedDate { get => (DateTime?)GetValue(SelectedDateProperty); set => SetValue(SelectedDateProperty, value); }

        /// <summary>The days drawn as selected: one unless MultiSelectDates.</summary>
        public List<DateTime> SelectedDates { get => (List<DateTime>)GetValue(SelectedDatesProperty); set => SetValue(SelectedDatesProperty, value); }

        /// <summary>Days in colours of their own; a later entry for a day overrides an earlier one.</summary>
        public ICollection<SpecialDate> SpecialDates { get => (ICollection<SpecialDate>)GetValue(SpecialDatesProperty); set => SetValue(SpecialDatesProperty, value); }

        public DateTime? MinDate { get => (DateTime?)GetValue(MinDateProperty); set => SetValue(MinDateProperty, value); }

        public DateTime? MaxDate { get => (DateTime?)GetValue(MaxDateProperty); set => SetValue(MaxDateProperty, value); }

        /// <summary>MinDate under another name (sets it).</summary>
        public DateTime? MinimumDate { get => (DateTime?)GetValue(MinimumDateProperty); set => SetValue(MinimumDateProperty, value); }

        /// <summary>MaxDate under another name (sets it).</summary>
        public DateTime? MaximumDate { get => (DateTime?)GetValue(MaximumDateProperty); set => SetValue(MaximumDateProperty, value); }

        /// <summary>Tapping a day toggles it in SelectedDates instead of replacing the selection.</summary>
        public bool MultiSelectDates { get => (bool)GetValue(MultiSelectDatesProperty); set => SetValue(MultiSelectDatesProperty, value); }

        /// <summary>Single or Multiple (MultiSelectDates), or None: tapping selects nothing.</summary>
        public SelectionMode SelectionMode
        {
            get => _selectionMode;
            set { _selectionMode = value; MultiSelectDates = value == SelectionMode.Multiple; }
        }

        /// <summary>False: the calendar only shows, taps on days do nothing.</summary>
        public bool IsHitTest { get; set; } = true;

        /// <summary>Executed with SelectedDate after each tap on a day.</summary>
        public ICommand SelectionChangedCommand { get => (ICommand)GetValue(SelectionChangedCommandProperty); set => SetValue(SelectionChangedCommandProperty, value); }

        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }

        /// <summary>The border around the whole grid of days.</summary>
        public double OuterBorderWidth { get => (double)GetValue(OuterBorderWidthProperty); set => SetValue(OuterBorderWidthProperty, value); }

        public Color DatesTextColor { get => (Color)GetValue(DatesTextColorProperty); set => SetValue(DatesTextColorProperty, value); }
        public double DatesFontSize { get => (double)GetValue(DatesFontSizeProperty); set => SetValue(DatesFontSizeProperty, value); }
        public FontAttributes DatesFontAttributes { get => (FontAttributes)GetValue(DatesFontAttributesProperty); set => SetValue(DatesFontAttributesProperty, value); }
        public Color DatesTextColorOutsideMonth { get => (Color)GetValue(DatesTextColorOutsideMonthProperty); set => SetValue(DatesTextColorOutsideMonthProperty, value); }
        public FontAttributes DatesFontAttributesOutsideMonth { get => (FontAttributes)GetValue(DatesFontAttributesOutsideMonthProperty); set => SetValue(DatesFontAttributesOutsideMonthProperty, value); }

        public Color SelectedBackgroundColor { get => (Color)GetValue(SelectedBackgroundColorProperty); set => SetValue(SelectedBackgroundColorProperty, value); }
        public Color SelectedBorderColor { get => (Color)GetValue(SelectedBorderColorProperty); set => SetValue(SelectedBorderColorProperty, value); }
        public double SelectedBorderWidth { get => (double)GetValue(SelectedBorderWidthProperty); set => SetValue(SelectedBorderWidthProperty, value); }
        public Color SelectedTextColor { get => (Color)GetValue(SelectedTextColorProperty); set => SetValue(SelectedTextColorProperty, value); }
        public double SelectedFontSize { get => (double)GetValue(SelectedFontSizeProperty); set => SetValue(SelectedFontSizeProperty, value); }
        public FontAttributes SelectedFontAttributes { get => (FontAttributes)GetValue(SelectedFontAttributesProperty); set => SetValue(SelectedFontAttributesProperty, value); }

        public Color DisabledBackgroundColor { get => (Color)GetValue(DisabledBackgroundColorProperty); set => SetValue(DisabledBackgroundColorProperty, value); }
        public Color DisabledBorderColor { get => (Color)GetValue(DisabledBorderColorProperty); set => SetValue(DisabledBorderColorProperty, value); }
        public double DisabledBorderWidth { get => (double)GetValue(DisabledBorderWidthProperty); set => SetValue(DisabledBorderWidthProperty, value); }
        public Color DisabledTextColor { get => (Color)GetValue(DisabledTextColorProperty); set => SetValue(DisabledTextColorProperty, value); }
        public double DisabledFontSize { get => (double)GetValue(DisabledFontSizeProperty); set => SetValue(DisabledFontSizeProperty, value); }
        public FontAttributes DisabledFontAttributes { get => (FontAttributes)GetValue(DisabledFontAttributesProperty); set => SetValue(DisabledFontAttributesProperty, value); }

        public Color WeekdaysTextColor { get => (Color)GetValue(WeekdaysTextColorProperty); set => SetValue(WeekdaysTextColorProperty, value); }
        public double WeekdaysFontSize { get => (double)GetValue(WeekdaysFontSizeProperty); set => SetValue(WeekdaysFontSizeProperty, value); }

        public Color TitleLabelTextColor { get => (Color)GetValue(TitleLabelTextColorProperty); set => SetValue(TitleLabelTextColorProperty, value); }
        public double TitleLabelFontSize { get => (double)GetValue(TitleLabelFontSizeProperty); set => SetValue(TitleLabelFontSizeProperty, value); }
        public FontAttributes TitleLabelFontAttributes { get => (FontAttributes)GetValue(TitleLabelFontAttributesProperty); set => SetValue(TitleLabelFontAttributesProperty, value); }

        // Other names for the colours and options above.
        public Color TextColor { get => DatesTextColor; set => DatesTextColor = value; }
        public Color DayOfWeekTextColor { get => WeekdaysTextColor; set => WeekdaysTextColor = value; }
        public Color HeaderTextColor { get => TitleLabelTextColor; set => TitleLabelTextColor = value; }
        public Color DisabledSelectionTextColor { get => DisabledTextColor; set => DisabledTextColor = value; }
        public LayoutOptions HeaderHorizontalOptions { get => TitleLabel.HorizontalOptions; set => TitleLabel.HorizontalOptions = value; }
        public Color ArrowsColor { get => TitleLeftArrow.TextColor; set => TitleLeftArrow.TextColor = TitleRightArrow.TextColor = value; }
        public Color ArrowsBackgroundColor { get => TitleLeftArrow.BackgroundColor; set => TitleLeftArrow.BackgroundColor = TitleRightArrow.BackgroundColor = value; }
        public LayoutOptions ItemHorizontalOptions { get => _itemHorizontalOptions; set { _itemHorizontalOptions = value; ForceRedraw(); } }

        /// <summary>The month and year shown.</summary>
        public Label TitleLabel { get; }

        /// <summary>Goes to the month before.</summary>
        public Button TitleLeftArrow { get; }

        /// <summary>Goes to the month after.</summary>
        public Button TitleRightArrow { get; }

        /// <summary>The row holding the arrows and the title.</summary>
        public StackLayout MonthNavigationLayout { get; }

        /// <summary>Builds the day buttons anew, then draws them.</summary>
        public void ForceRedraw()
        {
            _days.Children.Clear();
            _dayButtons.Clear();
            for (var i = 0; i < DaysShown; i++)
            {
                var index = i;
                var button = new Button { Padding = 0, HorizontalOptions = _itemHorizontalOptions };
                button.Clicked += (s, e) => OnDayTapped(_shownDates[index]);
                _dayButtons.Add(button);
                _days.Children.Add(button, i % 7, i / 7);
            }

            Redraw();
        }

        /// <summary>Draws the title, the weekday names and each day in the colours of its state.</summary>
        private void Redraw()
        {
            if (_dayButtons.Count < DaysShown)
            {
                return;
            }

            var culture = CultureInfo.CurrentCulture;
            var firstOfMonth = new DateTime(StartDate.Year, StartDate.Month, 1);
            var firstShown = firstOfMonth.AddDays(-(((int)firstOfMonth.DayOfWeek - (int)StartDay + 7) % 7));

            TitleLabel.Text = firstOfMonth.ToString("MMMM yyyy", culture);
            TitleLabel.TextColor = TitleLabelTextColor;
            TitleLabel.FontSize = TitleLabelFontSize;
            TitleLabel.FontAttributes = TitleLabelFontAttributes;

            for (var column = 0; column < 7; column++)
            {
                var weekday = (Label)_weekdays.Children[column];
                weekday.Text = culture.DateTimeFormat.AbbreviatedDayNames[((int)StartDay + column) % 7];
                weekday.TextColor = WeekdaysTextColor;
                weekday.FontSize = WeekdaysFontSize;
            }

            _days.Padding = OuterBorderWidth;
            _days.BackgroundColor = BorderColor;

            for (var i = 0; i < DaysShown; i++)
            {
                var date = firstShown.AddDays(i);
                _shownDates[i] = date;
                DrawDay(_dayButtons[i], date, date.Month == firstOfMonth.Month);
            }
        }

        private void DrawDay(Button button, DateTime date, bool inMonth)
        {
            var specials = SpecialDates?.Where(s => s.Date.Date == date).ToList() ?? new List<SpecialDate>();
            var enabled = (!MinDate.HasValue || date >= MinDate.Value.Date) &&
                          (!MaxDate.HasValue || date <= MaxDate.Value.Date) &&
                          (specials.Count == 0 || specials.Last().Selectable);
            var selected = SelectedDates?.Any(d => d.Date == date) ?? false;

            button.Text = date.Day.ToString(CultureInfo.CurrentCulture);
            button.IsEnabled = enabled;

            if (!enabled)
            {
                Paint(button, DisabledBackgroundColor, DisabledBorderColor, DisabledBorderWidth, DisabledTextColor, DisabledFontSize, DisabledFontAttributes);
            }
            else if (selected)
            {
                Paint(button, SelectedBackgroundColor, SelectedBorderColor, SelectedBorderWidth, SelectedTextColor, SelectedFontSize, SelectedFontAttributes);
                return;
            }
            else
            {
                Paint(button, Color.Transparent, BorderColor, BorderWidth, inMonth ? DatesTextColor : DatesTextColorOutsideMonth,
                    DatesFontSize, inMonth ? DatesFontAttributes : DatesFontAttributesOutsideMonth);
            }

            foreach (var special in specials)
            {
                button.BackgroundColor = special.BackgroundColor ?? button.BackgroundColor;
                button.BorderColor = special.BorderColor ?? button.BorderColor;
                button.TextColor = special.TextColor ?? button.TextColor;
            }
        }

        private static void Paint(Button button, Color background, Color border, double borderWidth, Color text, double fontSize, FontAttributes fontAttributes)
        {
            button.BackgroundColor = background;
            button.BorderColor = border;
            button.BorderWidth = borderWidth;
            button.TextColor = text;
            button.FontSize = fontSize;
            button.FontAttributes = fontAttributes;
        }

        private void OnDayTapped(DateTime date)
        {
            if (!IsHitTest || SelectionMode == SelectionMode.None)
            {
                return;
            }

            SelectedDates ??= new List<DateTime>();
            if (MultiSelectDates && SelectedDates.Remove(date))
            {
                SelectedDate = SelectedDates.Count > 0 ? SelectedDates.Last() : (DateTime?)null;
            }
            else
            {
                if (!MultiSelectDates)
                {
                    SelectedDates.Clear();
                }

                if (!SelectedDates.Contains(date))
                {
                    SelectedDates.Add(date);
                }

                SelectedDate = date;
            }

            Redraw();

            if (SelectionChangedCommand?.CanExecute(SelectedDate) == true)
            {
                SelectionChangedCommand.Execute(SelectedDate);
            }
        }

        /// <summary>Without MultiSelectDates the new date replaces the selection; with it, it is added.</summary>
        private void OnSelectedDateChanged(DateTime? date)
        {
            if (SelectedDates != null)
            {
                if (!MultiSelectDates)
                {
                    SelectedDates.Clear();
                }

                if (date.HasValue && !SelectedDates.Contains(date.Value))
                {
                    SelectedDates.Add(date.Value);
                }
            }

            Redraw();
        }

        /// <summary>A collection that tells of its changes is followed, so the days redraw when it changes.</summary>
        private void OnSpecialDatesChanged(object oldValue, object newValue)
        {
            if (oldValue is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= OnSpecialDatesCollectionChanged;
            }

            if (newValue is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += OnSpecialDatesCollectionChanged;
            }

            Redraw();
        }

        private void OnSpecialDatesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Redraw();

        /// <summary>Moves StartDate a month back or on, unless that month lies wholly outside MinDate/MaxDate.</summary>
        private void MoveMonth(int months)
        {
            var first = new DateTime(StartDate.Year, StartDate.Month, 1).AddMonths(months);
            if ((MinDate.HasValue && first.AddMonths(1) <= MinDate.Value.Date) || (MaxDate.HasValue && first > MaxDate.Value.Date))
            {
                return;
            }

            StartDate = first;
        }
    }
}
