/*
 * Builds the row layout for the page's `comments` list in code, so every comment item is drawn as
 * a bordered card. The constructor loads the markup first and then gives the list a `DataTemplate`
 * whose factory makes new labels for each cell. In each card, a header row holds the user label
 * and a second label, and a row below holds the description across the full width. Text is bound
 * to the item's `DisplayUser` and `Description` properties, and fonts and colors come from the
 * application's resource dictionary.
 */
using Xamarin.Forms;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Client.Core.ViewModels.BusinessLounge;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Client.Views.CustomControls;

namespace Fenmetor.BribeTec.Client.Views.BusinessLounge
{
    public partial class BusinessLoungeBookingDetailsView : BaseContentPage, IView<BusinessLoungeBookingDetailsViewModel>
    {
        public BusinessLoungeBookingDetailsView()
        {
            // This must run before the template is set, because the `comments` control it uses is
            // only created when the markup loads.
            this.InitializeComponent();

            // The list calls this factory for each cell it makes, so no label is shared between
            // rows and each row binds to its own item.
            comments.ItemTemplate = new DataTemplate(() =>
            {
                var userLabel = new Label {
                    Margin = new Thickness(0),
                    FontFamily = Application.Current.Resources["CatamaranSemiBold"] as string,
                    FontSize = 12,
                    AutomationId = "UserLabel",
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    TextColor = (Color)Application.Current.Resources ["MainTextColor"] };
                // The binding path is read from the cell's binding context, which is the comment
                // item, so a missing property just leaves the label empty.
                userLabel.SetBinding(Label.TextProperty, "DisplayUser");
                Grid.SetRow(userLabel, 0);
                Grid.SetColumn(userLabel, 0);

                var secondLabel = new Label {
                    Margin = new Thickness(0),
                    FontFamily = Application.Current.Resources ["CatamaranSemiBold"] as string,
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    TextColor = (Color)Application.Current.Resources ["MainTextColor"] };
                Grid.SetRow(secondLabel, 0);
                // This sits in the auto-width second column, so it takes only as much width as its
                // text, and the user label takes the rest of the header.
                Grid.SetColumn(secondLabel, 1);

                var descriptionLabel = new Label{
                    Margin =new Thickness(0),
                    AutomationId ="DescriptionLabel",
                    FontSize = 13,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    TextColor = (Color)Application.Current.Resources ["MainTextColor"],
                    VerticalOptions = LayoutOptions.FillAndExpand,
                };
                descriptionLabel.SetBinding(Label.TextProperty, "Description");
                Grid.SetRow(descriptionLabel, 1);
                // Spanning both columns lets the description wrap across the whole card width
                // instead of only the star column.
                Grid.SetColumnSpan(descriptionLabel, 2);

                return new ViewCellTransparent()
                {
                    IsEnabled = true,

                    View = new Frame
                    {
                        Margin = new Thickness(0,0,0, 4),
                        Padding = new Thickness(0),
                        BackgroundColor = Color.Transparent,
                        BorderColor = Color.Gray,
                        CornerRadius = 0,
                        HasShadow=false,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,

                        Content = new Grid()
                        {
                            Padding = new Thickness(12),
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            RowSpacing = 0,
                            VerticalOptions = LayoutOptions.FillAndExpand,

                            ColumnDefinitions =
                            {
                                new ColumnDefinition {
                                    // This star column takes whatever width is left after the auto
                                    // column is measured.
                                    Width = new GridLength(1, GridUnitType.Star)
                                },
                                new ColumnDefinition {
                                    Width = GridLength.Auto
                                }
                            },
                            RowDefinitions =
                            {
                                new RowDefinition {
                                    // The header row is only as tall as its labels, and the star
                                    // row below gives the description the remaining height.
                                    Height = GridLength.Auto
                                },
                                new RowDefinition {
                                    Height = new GridLength(1, GridUnitType.Star)
                                }
                            },

                            Children =
                            {
                                userLabel,
                                secondLabel,
                                descriptionLabel
                            }
                        }
                    }
                };
            });
        }
    }
}
