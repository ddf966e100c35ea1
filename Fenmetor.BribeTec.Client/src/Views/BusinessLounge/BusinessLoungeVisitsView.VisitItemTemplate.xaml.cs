/*
 * Builds in code the row template for a list of business lounge visits. Each row has a selection
 * icon beside an expandable view: its header shows a lounge icon, the company name and the email,
 * and its hidden part shows the check-in date and time. CreateVisitItemTemplate returns a
 * DataTemplate whose factory builds new controls for each row and binds them to the item's
 * IsSelected, CompanyName, Email and CheckInDate. Colors, fonts and converters come from
 * GetResource, which checks page resources before application resources, and fixed captions come
 * from Translate.
 */
using System.Runtime.CompilerServices;
using Autofac;
using Fenmetor.BribeTec.Client.Core.ViewModels.BusinessLounge;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Client.Views.CustomControls.ExpandableCollectionView;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.BusinessLounge
{
    /// <inheritdoc cref="IView{BusinessLoungeVisitsViewModel}" />    
    /// <summary>
    /// BusinessLoungeVisitsView class
    /// </summary>
    /// <seealso cref="IView{BusinessLoungeVisitsViewModel}" />
    public partial class BusinessLoungeVisitsView : BaseContentPage, IView<BusinessLoungeVisitsViewModel>
    {
        /// <summary>
        /// Builds the template of a single lounge visit row.
        /// </summary>
        private DataTemplate CreateVisitItemTemplate()
        {
            // The factory lambda runs once for each row the list creates, so rows never share
            // controls. The bindings resolve against whatever visit object becomes that row's
            // BindingContext.
            return new DataTemplate(() =>
            {
                // A top margin of 12 aligns the selection icon with the header text, so it does
                // not stay centered on a row that grows when expanded.
                var selectionIcon = new FontIcon
                {
                    Margin = new Thickness(0, 12, 10, 0),
                    FontSize = 20,
                    TextColor = GetResource<Color>("SubTextColor"),
                    VerticalOptions = LayoutOptions.Start,
                    VerticalTextAlignment = TextAlignment.Start
                };
                Grid.SetColumn(selectionIcon, 0);
                // The unchecked square is the default. The trigger below replaces it only while
                // the item is selected.
                selectionIcon.SetValue(FontIcon.IconProperty, "th-square");

                // When IsSelected matches, both setters apply. When the binding changes away from
                // that value, the trigger removes its setters and the icon falls back to the
                // square and the SubTextColor set above.
                var selectedTrigger = new DataTrigger(typeof(FontIcon))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "True"
                };
                selectedTrigger.Setters.Add(new Setter { Property = FontIcon.IconProperty, Value = "th-check-square" });
                // The highlight color is read from the Primary resource once, when the row is
                // built, so later changes to that resource do not reach existing rows.
                selectedTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = GetResource<Color>("Primary") });
                selectionIcon.Triggers.Add(selectedTrigger);

                var loungeIcon = new FontIcon
                {
                    FontSize = 30,
                    VerticalOptions = LayoutOptions.Center
                };
                // The lounge icon spans both header rows in the first column, so it sits
                // vertically centered between the company name and the email lines.
                Grid.SetRow(loungeIcon, 0);
                Grid.SetRowSpan(loungeIcon, 2);
                Grid.SetColumn(loungeIcon, 0);
                loungeIcon.SetValue(FontIcon.IconProperty, "thl-lounge-chair");
                // SetDynamicResource keeps following the CentreCategoryColor key, unlike the
                // GetResource lookups, whose values are read once when the row is built.
                loungeIcon.SetDynamicResource(Label.TextColorProperty, "CentreCategoryColor");

                // The right margin of 40 keeps the truncated name short of the row's right edge.
                // The negative bottom margin pulls it 4 units toward the email line below.
                var companyNameLabel = new Label
                {
                    Margin = new Thickness(0, 0, 40, -4),
                    AutomationId = "CompanyName",
                    FontFamily = GetResource<string>("CatamaranSemiBold"),
                    FontSize = 15,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = GetResource<Color>("MainTextColor"),
                    VerticalOptions = LayoutOptions.End
                };
                Grid.SetRow(companyNameLabel, 0);
                Grid.SetColumn(companyNameLabel, 1);
                companyNameLabel.SetBinding(Label.TextProperty, new Binding("CompanyName"));

                var emailLabel = new Label
                {
                    AutomationId = "Email",
                    FontFamily = GetResource<string>("CatamaranMedium"),
                    FontSize = 13,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = GetResource<Color>("SubTextColor"),
                    VerticalOptions = LayoutOptions.StartAndExpand
                };
                Grid.SetRow(emailLabel, 1);
                Grid.SetColumn(emailLabel, 1);
                emailLabel.SetBinding(Label.TextProperty, new Binding("Email"));

                // The grid has four columns: a fixed 30 for the lounge icon, a star column for the
                // text, then an Auto column and a fixed 15 that no child shown here occupies. Its
                // two equal star rows, with the name aligned to the bottom of the top row and the
                // email to the top of the bottom row, make the two lines meet in the middle.
                var header = new Grid
                {
                    ColumnSpacing = 16,
                    RowSpacing = 0
                };
                header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
                header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15) });
                header.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                header.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                header.Children.Add(loungeIcon);
                header.Children.Add(companyNameLabel);
                header.Children.Add(emailLabel);

                // The caption text is translated each time a row is built, so every row repeats
                // the same lookup.
                var dateLabel = new Label
                {
                    Margin = new Thickness(0, 0, 12, 0),
                    AutomationId = "DateLabel",
                    FontFamily = GetResource<string>("CatamaranMedium"),
                    FontSize = 13,
                    HorizontalOptions = LayoutOptions.Start,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Text = Translate("LblDate"),
                    TextColor = GetResource<Color>("MainTextColor"),
                    VerticalOptions = LayoutOptions.Start
                };
                Grid.SetRow(dateLabel, 0);
                Grid.SetColumn(dateLabel, 0);

                // The negative right margin of 30 lets the bold value run past its column's right
                // edge before tail truncation cuts it.
                var checkInDateLabel = new Label
                {
                    Margin = new Thickness(0, 0, -30, 0),
                    AutomationId = "CheckInDate",
                    FontFamily = GetResource<string>("CatamaranBold"),
                    FontSize = 13,
                    HorizontalOptions = LayoutOptions.Start,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = GetResource<Color>("MainTextColor"),
                    VerticalOptions = LayoutOptions.Start
                };
                Grid.SetRow(checkInDateLabel, 0);
                Grid.SetColumn(checkInDateLabel, 1);
                // The date and time labels both bind CheckInDate through the same converter
                // resource and differ only in the format parameter, DateWithDayName here and Time
                // below.
                checkInDateLabel.SetBinding(Label.TextProperty, new Binding(
                    "CheckInDate",
                    converter: GetResource<IValueConverter>("DateTimeFormatConverter"),
                    converterParameter: DateTimeFormats.DateWithDayName));

                var startTimeLabel = new Label
                {
                    AutomationId = "StartTimeLabel",
                    FontFamily = GetResource<string>("CatamaranMedium"),
                    FontSize = 13,
                    HorizontalOptions = LayoutOptions.Start,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Text = Translate("LblStartTime"),
                    TextColor = GetResource<Color>("MainTextColor"),
                    VerticalOptions = LayoutOptions.Start
                };
                Grid.SetRow(startTimeLabel, 1);
                Grid.SetColumn(startTimeLabel, 0);

                var checkInTimeLabel = new Label
                {
                    Margin = new Thickness(0, 0, -30, 0),
                    AutomationId = "CheckInTime",
                    FontFamily = GetResource<string>("CatamaranBold"),
                    FontSize = 13,
                    HorizontalOptions = LayoutOptions.Start,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = GetResource<Color>("MainTextColor"),
                    VerticalOptions = LayoutOptions.Start
                };
                Grid.SetRow(checkInTimeLabel, 1);
                Grid.SetColumn(checkInTimeLabel, 1);
                checkInTimeLabel.SetBinding(Label.TextProperty, new Binding(
                    "CheckInDate",
                    converter: GetResource<IValueConverter>("DateTimeFormatConverter"),
                    converterParameter: DateTimeFormats.Time));

                // The detail grid is the content that is shown or hidden when the expandable view
                // toggles. Its 5-unit vertical padding separates it from the header.
                var details = new Grid
                {
                    Padding = new Thickness(0, 5),
                    ColumnSpacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = 0,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // A 2:3 star split gives the captions 40% of the width and the values 60%.
                details.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                details.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                details.Children.Add(dateLabel);
                details.Children.Add(checkInDateLabel);
                details.Children.Add(startTimeLabel);
                details.Children.Add(checkInTimeLabel);

                // MinimumHeightRequest of 50 gives the collapsed row a floor height even when the
                // header text is short.
                var expandableView = new ExpandableView
                {
                    MinimumHeightRequest = 50
                };
                Grid.SetColumn(expandableView, 1);
                expandableView.SetValue(ExpandableView.ArrowColorProperty, Color.Black);
                expandableView.SetValue(ExpandableView.IsArrowVisibleProperty, (bool?)true);
                // Every row starts collapsed. The expanded state belongs to this row instance and
                // is not bound to the visit item.
                expandableView.SetValue(ExpandableView.IsExpandedProperty, false);
                expandableView.Header = header;
                expandableView.ContentView = details;

                var root = new Grid
                {
                    Margin = new Thickness(0, 2, 0, 0),
                    Padding = new Thickness(16, 5),
                    BackgroundColor = Color.White,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                // The Auto column fits the selection icon placed in column 0. The star column
                // gives the rest of the width to the expandable view placed in column 1.
                root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                root.Children.Add(selectionIcon);
                root.Children.Add(expandableView);

                return root;
            });
        }

        /// <summary>
        /// Looks up a resource on the page first, then on the application.
        /// </summary>
        private T GetResource<T>(string key)
        {
            // The page's own dictionary is checked first, so a key defined on the page overrides
            // the same key at application level. The cast throws if the stored value is not of
            // type T.
            if (this.Resources != null && this.Resources.TryGetValue(key, out var value))
            {
                return (T)value;
            }

            // If the page does not have the key, the application dictionary is used. Its indexer
            // throws when the key is also missing there, so a misspelled key fails while the row
            // is being built.
            return (T)Application.Current.Resources[key];
        }

        /// <summary>
        /// Returns the localized text for the given key.
        /// </summary>
        private static string Translate(string key)
        {
            // The markup extension is called directly rather than from XAML: the key goes into
            // Text, ProvideValue is called with no service provider, and its result is cast to
            // string.
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }
    }
}
