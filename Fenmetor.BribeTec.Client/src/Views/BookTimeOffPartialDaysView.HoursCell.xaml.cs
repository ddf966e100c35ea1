/*
 * Builds, in code, the list cell for one day on the partial-days time-off page. Each cell is a
 * styled card holding a grid: the formatted date sits on the left, and an "Hours" caption with a
 * two-character numeric entry bound to TotalHours sits on the right. The hours area is shown or
 * hidden by IsWorkingDay, and the same flag sets the container's opacity. Styles and converters
 * come from FindResource, which checks the elements in parentValues first and then the application
 * resources.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Fenmetor.BribeTec.Client.Views
{
    public partial class BookTimeOffPartialDaysView : BaseContentPage, IView<BookTimeOffPartialDaysViewModel>, IDisposableExtended
    {
        private sealed partial class ap
        {
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell { AutomationId = "PartialDayCell" };
                // Each call creates a fresh NameScope on the cell, so every cell can register its
                // own "EntryHours" without clashing with other cells.
                var nameScope = new NameScope();
                NameScope.SetNameScope(cell, nameScope);

                var container = new StackLayout { HeightRequest = 48d };
                // The container's opacity comes from IsWorkingDay through the opacity converter,
                // while the hours area below uses the same flag directly for visibility.
                container.SetBinding(VisualElement.OpacityProperty, new Binding("IsWorkingDay", converter: (IValueConverter)FindResource("absenceRequestDayOpacityConverter")));
                // FindResource returns null for a missing key, which would leave the container
                // with no style.
                container.Style = (Style)FindResource("ListItemContainer");

                var card = new Frame { Style = (Style)FindResource("CardStyle") };

                var grid = new Grid
                {
                    Padding = new Thickness(12d, 6d),
                    BackgroundColor = Color.Transparent,
                    Style = (Style)FindResource("ListItem")
                };
                // The grid has one auto-height row and two equal star columns, so the date and the
                // hours area each take half the width.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var dayTitle = new Label { AutomationId = "DayTitle" };
                Grid.SetRow(dayTitle, 0);
                Grid.SetColumn(dayTitle, 0);
                // Unlike the one-time FindResource lookups, a dynamic resource is resolved by key
                // through the element tree and follows later changes to that resource.
                dayTitle.SetDynamicResource(VisualElement.StyleProperty, "ListItemHoursMainTextStyle");
                dayTitle.SetBinding(Label.TextProperty, new Binding("Date",
                    converter: (IValueConverter)FindResource("DateTimeFormatConverter"),
                    converterParameter: DateTimeFormats.DateWithDayName));
                grid.Children.Add(dayTitle);

                var hoursLayout = new StackLayout { HorizontalOptions = LayoutOptions.End };
                Grid.SetRow(hoursLayout, 0);
                Grid.SetColumn(hoursLayout, 1);
                hoursLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsWorkingDay"));
                hoursLayout.Orientation = StackOrientation.Horizontal;
                hoursLayout.Spacing = 8d;
                hoursLayout.VerticalOptions = LayoutOptions.End;

                var hoursLabel = new Label
                {
                    AutomationId = "Hours",
                    Style = (Style)FindResource("HoursLabelStyle")
                };
                // The caption is translated once, in uppercase, when the cell is built, and it is
                // not bound to anything afterwards.
                var hoursText = new TranslateExtension { IsUppercaseEnabled = true, Text = "Hours" };
                hoursLabel.Text = (string)hoursText.ProvideValue(null);
                hoursLayout.Children.Add(hoursLabel);

                var hoursFrame = new Frame
                {
                    Padding = new Thickness(0d),
                    BorderColor = Color.FromRgb(69, 173, 58),
                    CornerRadius = 5f,
                    HasShadow = false,
                    HeightRequest = 45d,
                    WidthRequest = 80d
                };

                // MaxLength 2 limits input to two characters, so a typed value can be at most 99.
                var hoursEntry = new Entry
                {
                    StyleId = "EntryHours",
                    Margin = new Thickness(0d, 0d, 5d, 0d),
                    AutomationId = "TotalHours",
                    FontSize = 14d,
                    HorizontalOptions = LayoutOptions.Fill,
                    HorizontalTextAlignment = TextAlignment.End,
                    Keyboard = Keyboard.Numeric,
                    MaxLength = 2
                };
                nameScope.RegisterName("EntryHours", hoursEntry);
                // Entry.Text binds two-way by default, so edits go back to TotalHours through
                // totalHoursEmptyConverter as well as being displayed through it.
                hoursEntry.SetBinding(Entry.TextProperty, new Binding("TotalHours", converter: (IValueConverter)FindResource("totalHoursEmptyConverter")));
                hoursEntry.TextColor = Color.FromRgb(59, 77, 113);
                hoursEntry.VerticalOptions = LayoutOptions.Center;

                // The view is assembled from the inside out: entry into frame, frame into the
                // hours row, grid into the card, card into the container, and the container
                // becomes the cell's view.
                hoursFrame.Content = hoursEntry;
                hoursLayout.Children.Add(hoursFrame);
                grid.Children.Add(hoursLayout);
                card.Content = grid;
                container.Children.Add(card);
                cell.View = container;
                return cell;
            }

            /// <summary>
            /// Returns the first match found among parentValues that are VisualElements, in
            /// iteration order, and falls back to the application resources.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (var parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources.TryGetValue(key, out var value))
                        return value;
                }

                object applicationValue = null;
                // If there is no current Application or no resource dictionary, applicationValue
                // stays null, and null is returned.
                Application.Current?.Resources?.TryGetValue(key, out applicationValue);
                return applicationValue;
            }
        }
    }
}
