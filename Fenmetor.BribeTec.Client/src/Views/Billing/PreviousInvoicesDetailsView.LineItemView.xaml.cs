/*
 * Builds, in code, the row template for one invoice line item on the previous-invoice details
 * page, and resolves the styles that template uses. CreateLineItemTemplate lays out a grid with a
 * selection icon, a title, a date description, a formatted amount and an info icon. Their text and
 * visibility bind to the line item that becomes each row's BindingContext. Taps on the row and on
 * the info icon run commands from the page's root view model, passing the tapped line item.
 * FindTemplateResource supplies fonts and colours, checking the page's own resources before the
 * application's.
 */
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.Billing {
    public partial class PreviousInvoicesDetailsView : global::Fenmetor.BribeTec.Client.Views.Pages.BaseContentPage, global::Fenmetor.BribeTec.Common.IView<global::Fenmetor.BribeTec.Client.Core.ViewModels.Billing.PreviousInvoicesDetailsViewModel>, global::Fenmetor.BribeTec.Common.IDisposableExtended, global::System.IDisposable {
        /// <summary>
        /// Each call creates a new grid with its own gesture recognizers and trigger, so it can
        /// serve as the factory for every row.
        /// </summary>
        private View CreateLineItemTemplate() {
            var selectLineItemTap = new TapGestureRecognizer();
            // Inside a row the BindingContext is the line item, so the command is read from the
            // root view's BindingContext instead, through the explicit source and the
            // "BindingContext." path prefix.
            selectLineItemTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SelectLineItemCommand", source: PreviousInvoicesDetailsRootView));
            // The path "." passes the row's own BindingContext, the line item, as the command
            // parameter.
            selectLineItemTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

            // Columns from left to right hold the selection icon sized to content, text taking the
            // remaining width, the amount sized to content, and a fixed 20-unit column for the
            // info icon, matching its font size of 20.
            var itemGrid = new Grid {
                Padding = new Thickness(32.0, 12.0, 16.0, 12.0),
                BackgroundColor = Color.White,
                ColumnSpacing = 16.0,
                RowSpacing = 0.0,
                ColumnDefinitions = {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength(20) }
                },
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            // The recognizer is attached to the grid, so a tap anywhere on the row that no child
            // consumes selects the item.
            itemGrid.GestureRecognizers.Add(selectLineItemTap);

            // The selection icon is input-transparent so taps on it fall through to the row's
            // select gesture.
            var selectionIcon = new FontIcon {
                FontSize = 20,
                InputTransparent = true,
                TextColor = (Color)FindTemplateResource("SubTextColor"),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(selectionIcon, 0);
            // Spanning rows 0 and 1 with centred vertical options keeps the icon centred against
            // the title and date lines together.
            Grid.SetRowSpan(selectionIcon, 2);
            Grid.SetColumn(selectionIcon, 0);
            selectionIcon.SetValue(FontIcon.IconProperty, "th-square");
            // When the bound IsSelected matches the trigger value, the setters swap in the
            // checked-square icon and the Primary colour. When it stops matching, the trigger
            // restores the unchecked icon and sub-text colour set above.
            var selectedTrigger = new DataTrigger(typeof(FontIcon)) {
                Binding = new Binding("IsSelected"),
                Value = "True"
            };
            selectedTrigger.Setters.Add(new Setter {
                Property = FontIcon.IconProperty,
                Value = "th-check-square"
            });
            selectedTrigger.Setters.Add(new Setter {
                Property = Label.TextColorProperty,
                Value = FindTemplateResource("Primary")
            });
            selectionIcon.Triggers.Add(selectedTrigger);
            itemGrid.Children.Add(selectionIcon);

            var titleLabel = new Label {
                AutomationId = "TitleLabel",
                FontFamily = (string)FindTemplateResource("CatamaranSemiBold"),
                FontSize = 14,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = (Color)FindTemplateResource("MainTextColor"),
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetRow(titleLabel, 0);
            Grid.SetColumn(titleLabel, 1);
            // The title spans the text and amount columns, so a long title can run over the amount
            // column before it is tail-truncated.
            Grid.SetColumnSpan(titleLabel, 2);
            titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
            itemGrid.Children.Add(titleLabel);

            var dateDescriptionLabel = new Label {
                AutomationId = "DateDescriptionLabel",
                FontFamily = (string)FindTemplateResource("CatamaranMedium"),
                FontSize = 13,
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = (Color)FindTemplateResource("SubTextColor"),
                VerticalOptions = LayoutOptions.Start
            };
            // With the title aligned to the bottom of row 0 and the date to the top of row 1, the
            // two lines sit close together, and the amount shares row 1 beside the date.
            Grid.SetRow(dateDescriptionLabel, 1);
            Grid.SetColumn(dateDescriptionLabel, 1);
            dateDescriptionLabel.SetBinding(Label.TextProperty, new Binding("DateDescription"));
            itemGrid.Children.Add(dateDescriptionLabel);

            var formattedAmountLabel = new Label {
                AutomationId = "FormattedAmountLabel",
                FontFamily = (string)FindTemplateResource("CatamaranMedium"),
                FontSize = 13,
                HorizontalOptions = LayoutOptions.End,
                TextColor = (Color)FindTemplateResource("SubTextColor"),
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetRow(formattedAmountLabel, 1);
            Grid.SetColumn(formattedAmountLabel, 2);
            formattedAmountLabel.SetBinding(Label.TextProperty, new Binding("FormattedAmount"));
            itemGrid.Children.Add(formattedAmountLabel);

            // Unlike the selection icon, this icon keeps input, so a tap on it runs its own
            // credit-history command.
            var infoIcon = new FontIcon {
                AutomationId = "InfoIcon",
                FontSize = 20,
                HorizontalOptions = LayoutOptions.Center,
                InputTransparent = false,
                TextColor = (Color)FindTemplateResource("Primary"),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(infoIcon, 0);
            Grid.SetRowSpan(infoIcon, 2);
            Grid.SetColumn(infoIcon, 3);
            infoIcon.SetValue(FontIcon.IconProperty, "thl-info-1");
            // The icon shows only when the item reports a previous credit or one in progress. When
            // it is hidden, column 3 still reserves its 20 units.
            infoIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPreviouslyCreditedOrHasCreditInProgress"));
            var showCreditHistoryTap = new TapGestureRecognizer();
            // Uses the same root-view binding as the select command, with the line item as
            // parameter.
            showCreditHistoryTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ShowCreditHistoryCommand", source: PreviousInvoicesDetailsRootView));
            showCreditHistoryTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            infoIcon.GestureRecognizers.Add(showCreditHistoryTap);
            itemGrid.Children.Add(infoIcon);

            return itemGrid;
        }

        /// <summary>
        /// Looks up the key in the page's Resources first, so a page-level entry overrides an
        /// application-wide one with the same key.
        /// </summary>
        private object FindTemplateResource(string key) {
            if (Resources != null && Resources.TryGetValue(key, out var value)) {
                return value;
            }
            // The fallback uses the indexer, which throws KeyNotFoundException if the application
            // dictionary also lacks the key. Callers cast the result to Color or string, so the
            // stored value must already be of that type.
            return Application.Current.Resources[key];
        }
    }
}
