/*
 * Shows a nullable date in the Value label. A selected date appears with its day name in the
 * current culture and the main text colour; with no date, the placeholder appears in the sub text
 * colour. Both property-changed callbacks write to the same label, so the placeholder shows only
 * while SelectedDate is null.
 */
using System;
using System.Globalization;
using Fenmetor.BribeTec.Client.Converters;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalendarPicker
    {
        public static readonly BindableProperty PlaceholderProperty =
            BindableProperty.Create(nameof(Placeholder), typeof (string), typeof (CalendarPicker), null, BindingMode.OneWay, propertyChanged: OnPlaceholderChanged);

        /// <summary>
        /// Binds two-way by default, so a date set on the control flows back to the bound source.
        /// </summary>
        public static readonly BindableProperty SelectedDateProperty =
            BindableProperty.Create(nameof(SelectedDate), typeof(DateTime?), typeof(CalendarPicker), null, BindingMode.TwoWay, propertyChanged: OnSelectedDateChanged);

        private static readonly DateTimeFormatConverter _dateTimeFormatConverter = new DateTimeFormatConverter();
        /// <summary>
        /// These colours are read once, when the type is first used, so Application.Current must
        /// already hold the SubTextColor and MainTextColor resources by then.
        /// </summary>
        private static readonly Color SubTextColor = (Color)Application.Current.Resources["SubTextColor"];
        private static readonly Color MainTextColor = (Color)Application.Current.Resources["MainTextColor"];

        public CalendarPicker()
        {
            InitializeComponent();
        }

        public string Placeholder
        {
            get { return (string)GetValue(PlaceholderProperty); }
            set { SetValue(PlaceholderProperty, value); }
        }

        public DateTime? SelectedDate
        {
            get => (DateTime?)GetValue(SelectedDateProperty);
            set => SetValue(SelectedDateProperty, value);
        }


        private static void OnSelectedDateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Clearing the date brings back the current Placeholder text and the dimmer colour.
            if (newValue == null)
            {
                ((CalendarPicker)bindable).Value.TextColor = SubTextColor;
                ((CalendarPicker)bindable).Value.Text = ((CalendarPicker)bindable).Placeholder;
            }
            else 
            {
                ((CalendarPicker)bindable).Value.TextColor = MainTextColor;
                ((CalendarPicker)bindable).Value.Text = (string)_dateTimeFormatConverter.Convert(newValue, typeof(string), DateTimeFormats.DateWithDayName, CultureInfo.CurrentCulture);
            } 
        }

        private static void OnPlaceholderChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // A selected date takes priority: the new placeholder is stored but not shown until
            // the date is cleared to null.
            if (((CalendarPicker)bindable).SelectedDate != null)
                return;
            ((CalendarPicker)bindable).Value.TextColor = SubTextColor;
            ((CalendarPicker)bindable).Value.Text = ((string)newValue);
        }
    }
}
