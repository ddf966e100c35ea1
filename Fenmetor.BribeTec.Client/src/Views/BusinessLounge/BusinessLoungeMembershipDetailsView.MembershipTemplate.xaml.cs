/*
 * Builds in code the list cell that shows one membership: a horizontal header with a card icon and
 * the bound membership type, above a two-column grid of caption and value rows. LoadDataTemplate
 * puts the layout together, calling AddCaption for column 0 and AddValue for column 1 with the
 * same row index so that each caption lines up with its value. Fonts, colors and the date
 * converter all come from the application-wide resource dictionary through GetResource. Bindings
 * resolve against whatever binding context the cell is given.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.BusinessLounge;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Client.Views.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.BusinessLounge
{
    public partial class BusinessLoungeMembershipDetailsView : BaseContentPage, IView<BusinessLoungeMembershipDetailsViewModel>
    {
        #region Nested Types

        private sealed partial class MembershipTemplate
        {
            /// <summary>
            /// Each call creates a new set of controls, so no view instance is shared between cells
            /// built from this template.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCellTransparent { IsEnabled = true };
                var content = new StackLayout { Orientation = StackOrientation.Vertical };

                var header = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 4d };

                var icon = new FontIcon
                {
                    FontSize = 24d,
                    HorizontalOptions = LayoutOptions.Start
                };
                icon.SetValue(FontIcon.IconProperty, "th-credit-card-2");
                icon.TextColor = GetResource<Color>("Primary");
                header.Children.Add(icon);

                var membershipType = new Label
                {
                    AutomationId = "MembershipType",
                    FontFamily = GetResource<string>("CatamaranBold"),
                    FontSize = 16d,
                    HorizontalOptions = LayoutOptions.Start
                };
                membershipType.SetBinding(Label.TextProperty, new Binding("MembershipType"));
                membershipType.TextColor = GetResource<Color>("Primary");
                header.Children.Add(membershipType);

                content.Children.Add(header);

                var details = new Grid
                {
                    ColumnSpacing = 10d,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start
                };
                // The Auto first column is as wide as the widest caption, and the Star second
                // column gives the values the rest of the width.
                details.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                details.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // Seven Auto rows match the seven caption and value pairs below, at rows 0 to 6;
                // adding a field means raising this count and using row 7.
                for (int row = 0; row < 7; row++)
                {
                    details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                }

                AddCaption(details, 0, "MembershipNumberLabel", "LblMembershipNumber");
                AddCaption(details, 1, "ValidFromDateLabel", "LblValidFromDate");
                AddCaption(details, 2, "ExpiresDateLabel", "LblExpiresDate");
                AddCaption(details, 3, "LocationLabel", "LblLocation");
                AddCaption(details, 4, "RegionLabel", "LblRegion");
                AddCaption(details, 5, "AllowanceLabel", "LblAllowance");
                AddCaption(details, 6, "RemainingVisitsLabel", "LblRemainingVisits");

                AddValue(details, 0, "MembershipNumber", new Binding("MembershipNumber"));
                // Both date rows use the same DateTimeFormatConverter resource, so their format is
                // set wherever that converter is registered.
                AddValue(details, 1, "ValidFromDate", new Binding("ValidFromDate", converter: GetResource<IValueConverter>("DateTimeFormatConverter")));
                // The binding path ExpireDate must match the property name on the bound object,
                // while the AutomationId ExpiresDate only identifies the label for UI automation,
                // so the two need not be the same.
                AddValue(details, 2, "ExpiresDate", new Binding("ExpireDate", converter: GetResource<IValueConverter>("DateTimeFormatConverter")));
                AddValue(details, 3, "Location", new Binding("Location"));
                AddValue(details, 4, "Region", new Binding("Region"));
                AddValue(details, 5, "Allowance", new Binding("Allowance"));
                AddValue(details, 6, "RemainingVisits", new Binding("RemainingVisits"));

                content.Children.Add(details);

                cell.View = content;
                return cell;
            }

            private static void AddCaption(Grid grid, int row, string automationId, string textKey)
            {
                // The caption is translated once, when the cell is built, by calling
                // TranslateExtension directly with a null service provider. The result is a plain
                // string, not a binding, so the text does not change on its own afterwards.
                var caption = new Label
                {
                    AutomationId = automationId,
                    FontFamily = GetResource<string>("CatamaranMedium"),
                    HorizontalOptions = LayoutOptions.Start,
                    Text = (string)new TranslateExtension { Text = textKey }.ProvideValue(null),
                    TextColor = GetResource<Color>("MainTextColor")
                };
                grid.Children.Add(caption, 0, row);
            }

            private static void AddValue(Grid grid, int row, string automationId, BindingBase binding)
            {
                var value = new Label
                {
                    AutomationId = automationId,
                    FontFamily = GetResource<string>("CatamaranSemiBold"),
                    HorizontalOptions = LayoutOptions.Start
                };
                value.SetBinding(Label.TextProperty, binding);
                value.TextColor = GetResource<Color>("MainTextColor");
                grid.Children.Add(value, 1, row);
            }

            private static T GetResource<T>(string key)
            {
                // Application.Current must already be set. The cast throws if the key is missing
                // or if the stored value is not of type T.
                return (T)Application.Current.Resources[key];
            }
        }

        #endregion
    }
}
