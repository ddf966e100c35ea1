namespace Fenmetor.BribeTec.Client.Views.CustomControls.Calendar
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using Xamarin.Forms;
    using XamForms.Controls;

    /// <summary>
    /// Defines a custom calendar.
    /// </summary>
    public class CustomCalendar : XamForms.Controls.Calendar
    {
        /// <summary>
        /// The weekend days property.
        /// </summary>
        public static readonly BindableProperty WeekendDaysProperty =
            BindableProperty.Create(
                nameof(WeekendDays),
                typeof(List<DayOfWeek>),
                typeof(CustomCalendar),
                new List<DayOfWeek> { DayOfWeek.Saturday, DayOfWeek.Sunday },
                propertyChanged: OnWeekendDaysChanged);

        /// <summary>
        /// The uniform font size.
        /// </summary>
        private const int _FONT_SIZE = 12;

        /// <summary>
        /// The border width.
        /// </summary>
        private const int _BORDER_WIDTH = 1;

        /// <summary>
        /// Gets or sets the days of the week that are treated as weekend days.
        /// </summary>
        /// <value>
        /// The weekend days.
        /// </value>
        public List<DayOfWeek> WeekendDays
        {
            get => (List<DayOfWeek>)this.GetValue(WeekendDaysProperty);
            set => this.SetValue(WeekendDaysProperty, value);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomCalendar" /> class.
        /// </summary>
        public CustomCalendar()
        {
            // The constructor needs Application.Current and all four colour keys. A missing key or
            // a non-Color value throws.
            var purpleColor = (Color)Application.Current.Resources["PersonalCategoryColor"];
            var darkGrayColor = (Color)Application.Current.Resources["CalendarMainTextColor"];
            var lightGrayColor = (Color)Application.Current.Resources["CalendarSubTextColor"];
            var veryLightGrayColor = (Color)Application.Current.Resources["CalendarDaysOutsideMonthTextColor"];

            /* Padding & border. */
            Padding = new Thickness(
                horizontalSize: 8,
                verticalSize: 12);
            BorderColor = Color.Transparent;
            BorderWidth = _BORDER_WIDTH;
            OuterBorderWidth = _BORDER_WIDTH;

            /* Month label and view picker. */
            MonthNavigationLayout.Margin = new Thickness(
                left: 0,
                top: 0,
                right: 0,
                bottom: 12);

            /* Calendar of current month. */
            DatesFontSize = _FONT_SIZE;
            DatesFontAttributes = FontAttributes.None;
            DatesTextColor = darkGrayColor;

            /* Selected dates have special color. */
            SelectedBackgroundColor = purpleColor;
            SelectedBorderWidth = _BORDER_WIDTH;
            SelectedBorderColor = Color.White;
            SelectedFontSize = _FONT_SIZE;
            SelectedTextColor = Color.White;
            SelectedFontAttributes = FontAttributes.None;

            /* Disabled dates. */
            DisabledBackgroundColor = Color.White;
            DisabledBorderColor = Color.White;
            DisabledBorderWidth = _BORDER_WIDTH;
            DisabledFontSize = _FONT_SIZE;
            DisabledFontAttributes = FontAttributes.None;
            DisabledTextColor = veryLightGrayColor;

            /* Calendar of other months. */
            DatesTextColorOutsideMonth = lightGrayColor;
            DatesFontAttributesOutsideMonth = FontAttributes.None;

            /* Weekday labels. */
            WeekdaysTextColor = lightGrayColor;
            WeekdaysFontSize = _FONT_SIZE;

            /* Calendar title. */
            TitleLabelFontAttributes = FontAttributes.None;
            TitleLabelFontSize = 20;
            TitleLabelTextColor = darkGrayColor;
            TitleLabel.AutomationId = "TitleLabelAutomationId";

            /* Back arrow. */
            TitleLeftArrow.TextColor = darkGrayColor;
            TitleLeftArrow.FontAttributes = FontAttributes.None;
            TitleLeftArrow.FontSize = 24;
            TitleLeftArrow.Text = "<";

            /* Forward arrow. */
            TitleRightArrow.TextColor = darkGrayColor;
            TitleRightArrow.FontSize = 24;
            TitleRightArrow.FontAttributes = FontAttributes.None;
            TitleRightArrow.Text = ">";
        }

        /// <summary>
        /// Clear selected dates other than the selected date.
        /// </summary>
        public void ClearOtherSelectedDates()
        {
            /* Remove selected dates that are not the selected date. */
            SelectedDates.RemoveAll(x => x != SelectedDate);

            /* Add it back if there are no selected dates. */
            if (SelectedDate.HasValue &&
                SelectedDates.Count == 0)
            {
                // When SelectedDate is null, every date is removed and none is restored. Otherwise
                // exactly the selected date remains, re-added if it was not already in the list.
                SelectedDates.Add(SelectedDate.Value);
            }
        }

        /// <summary>
        /// Called when [property changed].
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // MinDate and SelectedDate each move the shown month. Each is handled on its own
            // notification, so whichever of the two changed last decides StartDate.
            if (propertyName == nameof(this.MinDate) &&
                MinDate.HasValue)
            {
                StartDate = MinDate.Value;
            }

            if (propertyName == nameof(this.SelectedDate) &&
                SelectedDate.HasValue)
            {
                StartDate = SelectedDate.Value;
            }

            // Weekends are marked again when Content or WeekendDays changes. A change of StartDate
            // on its own does not mark the weekends of the new month here.
            if (propertyName == nameof(this.Content) ||
                propertyName == nameof(this.WeekendDays))
            {
                MarkWeekends();
            }

            // On iOS a change of StartDate is followed by a forced redraw of the grid. Other
            // platforms rely on the base control alone.
            if (propertyName == nameof(this.StartDate) &&
                Device.RuntimePlatform == Device.iOS)
            {
                ForceRedraw();
            }
        }

        /// <summary>
        /// A new WeekendDays value is marked here and again through OnPropertyChanged. The second
        /// pass adds nothing because existing dates are skipped.
        /// </summary>
        private static void OnWeekendDaysChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is CustomCalendar calendar)
            {
                calendar.MarkWeekends();
            }
        }

        /// <summary>
        /// Marks the weekend days of the displayed month.
        /// </summary>
        private void MarkWeekends()
        {
            // The loop covers the whole month of StartDate. For a 30-day month, day 1 plus one
            // month minus one day gives day 30.
            var currentDate = new DateTime(StartDate.Year, StartDate.Month, 1);
            var lastDay = currentDate.AddMonths(1).AddDays(-1);
            // The indexer throws if the resource key is absent. Color? matches the nullable
            // TextColor of SpecialDate.
            Color? lightGrayColor = (Color)Application.Current.Resources["CalendarDisabledDaysTextColor"];

            while (currentDate <= lastDay)
            {
                // Dates that already have a special date are skipped, so their colours are kept
                // and a second run adds no duplicates. When SpecialDates is null, nothing is
                // marked.
                if (IsWeekend(currentDate) &&
                    SpecialDates != null &&
                    !SpecialDates.Any(x => x.Date == currentDate))
                {
                    SpecialDates.Add(new SpecialDate(currentDate) { TextColor = lightGrayColor });
                }

                currentDate = currentDate.AddDays(1);
            }
        }

        /// <summary>
        /// A null date is never a weekend.
        /// </summary>
        private bool IsWeekend(DateTime? date)
        {
            if (date.HasValue)
            {
                return WeekendDays.Contains(date.Value.DayOfWeek);
            }

            return false;
        }
    }
}
