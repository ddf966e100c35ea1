/*
 * Draws a calendar background as a three-row grid: row 0 holds year headers, row 1 holds column
 * titles with an optional highlight for today, and row 2 holds thin white separators. Changing
 * Columns or CalendarViewType rebuilds the body and then the header. Changing IsYearsHeaderVisible
 * rebuilds only the header. BuildView clears every child and column definition, and
 * BuildHeaderView needs those definitions to exist, so the body must be built first. In "6months"
 * and "Yearly" modes, column widths follow each column's day span; otherwise all columns get equal
 * width.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fenmetor.BribeTec.Common.Data;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    public class BorderedGridBackgroundView : ContentView
    {
        /// <summary>
        /// This is the view's only content. Its rows are Auto for years, Auto for titles and Star
        /// for separators, and ColumnSpacing 1 leaves a gap between columns.
        /// </summary>
        private readonly Grid _grid;

        public BorderedGridBackgroundView()
        {
            _grid = new Grid()
            {
                ColumnSpacing = 1,
                RowSpacing = 0,
                ColumnDefinitions = new ColumnDefinitionCollection(),
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            Content = _grid;
        }

        /// <summary>
        /// Only assigning a different list raises the rebuild callback; adding items to the same
        /// list instance is not picked up.
        /// </summary>
        public static readonly BindableProperty ColumnsProperty = BindableProperty.Create(nameof(Columns), typeof(List<InventoryCalendarColumn>), typeof(BorderedGridBackgroundView), default(List<InventoryCalendarColumn>), BindingMode.OneWay, propertyChanged: OnPropertyChanged);

        public List<InventoryCalendarColumn> Columns
        {
            get { return (List<InventoryCalendarColumn>)GetValue(ColumnsProperty); }
            set { SetValue(ColumnsProperty, value); }
        }

        /// <summary>
        /// This has no change callback, so a new color only shows on the next rebuild triggered by
        /// Columns or CalendarViewType.
        /// </summary>
        public static readonly BindableProperty HighlightColorProperty = BindableProperty.Create(nameof(HighlightColor), typeof(Color), typeof(BorderedGridBackgroundView), default(Color));

        public Color HighlightColor
        {
            get { return (Color)GetValue(HighlightColorProperty); }
            set { SetValue(HighlightColorProperty, value); }
        }

        public static readonly BindableProperty CalendarViewTypeProperty = BindableProperty.Create(nameof(CalendarViewType), typeof(string), typeof(BorderedGridBackgroundView), string.Empty, BindingMode.OneWay, propertyChanged: OnPropertyChanged);

        /// <summary>
        /// Like HighlightColor, this is only read inside BuildView.
        /// </summary>
        public static readonly BindableProperty CalendarViewBackgroundColorProperty = BindableProperty.Create(nameof(CalendarViewBackgroundColor), typeof(Color), typeof(BorderedGridBackgroundView), default(Color));

        public Color CalendarViewBackgroundColor
        {
            get { return (Color)GetValue(CalendarViewBackgroundColorProperty); }
            set { SetValue(CalendarViewBackgroundColorProperty, value); }
        }

        /// <summary>
        /// Toggling this rebuilds only row 0 and leaves the body as it is.
        /// </summary>
        public static readonly BindableProperty IsYearsHeaderVisibleProperty = BindableProperty.Create(nameof(IsYearsHeaderVisible), typeof(bool), typeof(BorderedGridBackgroundView), false, BindingMode.OneWay, propertyChanged: OnYearsHeaderPropertyChanged);

        public bool IsYearsHeaderVisible
        {
            get { return (bool)GetValue(IsYearsHeaderVisibleProperty); }
            set { SetValue(IsYearsHeaderVisibleProperty, value); }
        }

        public string CalendarViewType
        {
            get { return (string)GetValue(CalendarViewTypeProperty); }
            set { SetValue(CalendarViewTypeProperty, value); }
        }

        static void OnYearsHeaderPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((BorderedGridBackgroundView)bindable).BuildHeaderView();
        }
        /// <summary>
        /// BuildView runs first because BuildHeaderView returns early while the grid has no column
        /// definitions.
        /// </summary>
        static void OnPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((BorderedGridBackgroundView)bindable).BuildView();
            ((BorderedGridBackgroundView)bindable).BuildHeaderView();
        }

        private void BuildView()
        {
            if (string.IsNullOrEmpty(CalendarViewType)) return;

            // The grid is cleared before the Columns checks below, so a null list or a missing
            // EndDate leaves an empty grid instead of the old content.
            _grid.Children.Clear();
            _grid.ColumnDefinitions.Clear();

            bool isHighlightRequired = true;
            if (CalendarViewType.Equals("6months") || CalendarViewType.Equals("Yearly"))
            {
                isHighlightRequired = false;
            }

            if (Columns == null) return;
            // Proportional modes need EndDate on every column to compute widths; if any column
            // lacks one, nothing is built.
            if (
                (CalendarViewType.Equals("6months") || CalendarViewType.Equals("Yearly"))
                && Columns.Any(k => !k.EndDate.HasValue)
                )
            {
                return;
            }

            // If every column is today, as in a single-day view, no highlight is drawn, because
            // highlighting all of them would show nothing useful.
            var isEveryColumnToday = Columns.TrueForAll(x => x.DateTime.Date == DateTime.Today.Date);

            foreach (var column in Columns)
            {
                // The grid column is the item's position in the list.
                var columnIndex = Columns.IndexOf(column);
                if (CalendarViewType.Equals("6months") || CalendarViewType.Equals("Yearly"))
                {
                    // The star weight is the inclusive day count. A 31-day month next to a 28-day
                    // month gets weights 31 and 28, so the first takes 31/59 of the width.
                    var colWidth = new ColumnDefinition
                    {
                        Width = new GridLength((column.EndDate.Value - column.DateTime).TotalDays + 1, GridUnitType.Star)
                    };
                    _grid.ColumnDefinitions.Add(colWidth);
                }
                else
                {
                    _grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
                }

                _grid.BackgroundColor = CalendarViewBackgroundColor;

                // The highlight spans rows 1 and 2 of today's column.
                if (isHighlightRequired && !isEveryColumnToday && column.DateTime.Date == DateTime.Today.Date)
                {
                    var boxView = new BoxView
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Fill,
                        Color = HighlightColor,
                    };

                    // It is added before the title background and label, so those are drawn over
                    // it in row 1.
                    _grid.Children.Add(boxView, columnIndex, 1);
                    Grid.SetRowSpan(boxView, 2);
                }

                var label = new Label
                {
                    Text = column.Title,
                    HorizontalOptions = LayoutOptions.Center,
                    FontSize = 10,
                    LineBreakMode = LineBreakMode.TailTruncation,
                };

                // A white strip sits behind the title in row 1.
                var labelBackGround = new BoxView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Color = Color.White,
                    BackgroundColor = Color.White,
                    HeightRequest = 10
                };

                _grid.Children.Add(labelBackGround, columnIndex, 1);

                _grid.Children.Add(label, columnIndex, 1);
                // Separator returns a new BoxView on each access, giving a start-aligned 1-unit
                // white line in row 2.
                _grid.Children.Add(Separator, columnIndex, 2);
            }
        }

        private void BuildHeaderView()
        {
            // This needs the column definitions that BuildView creates.
            if (Columns == null || _grid == null || _grid.ColumnDefinitions.Count == 0) return;

            if (IsYearsHeaderVisible)
            {
                var colCount = 0;
                // Years come in first-appearance order, and each label starts where the previous
                // span ended. For example, two columns in one year followed by three in the next
                // put labels at columns 0–1 and 2–4. This placement relies on each year's columns
                // being adjacent.
                var years = Columns.Select(k => k.DateTime.Year).Distinct();
                foreach (var year in years)
                {
                    var span = Columns.Count(k => k.DateTime.Year == year);

                    var labelBackGround = new BoxView
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Color = Color.White,
                        BackgroundColor = Color.White,
                        HeightRequest = 10,
                        Margin = new Thickness(1, 1, 0, 1)
                    };

                    var label = new Label
                    {
                        Text = year.ToString(),
                        HorizontalOptions = LayoutOptions.Center,
                        FontSize = 10,
                        LineBreakMode = LineBreakMode.TailTruncation,
                    };

                    _grid.Children.Add(labelBackGround, colCount, 0);
                    _grid.Children.Add(label, colCount, 0);
                    // Both the label and its background span all of that year's columns.
                    Grid.SetColumnSpan(label, span);
                    Grid.SetColumnSpan(labelBackGround, span);

                    colCount += span;
                }
            }
            else
            {
                // Body views sit in rows 1 and 2, so row 0 holds only header views and removing it
                // clears just the year labels.
                var yearsLabel = _grid.Children.Where(k => Grid.GetRow(k) == 0).ToList();
                foreach (var item in yearsLabel)
                {
                    _grid.Children.Remove(item);
                }
            }
        }

        /// <summary>
        /// A new instance is created each time because a view can have only one parent.
        /// </summary>
        private static BoxView Separator
        {
            get
            {
                return new BoxView
                {
                    HorizontalOptions = LayoutOptions.Start,
                    WidthRequest = 1,
                    Color = Color.White
                };
            }
        }
    }
}
