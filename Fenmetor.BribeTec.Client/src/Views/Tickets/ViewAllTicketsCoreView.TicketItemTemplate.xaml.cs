/*
 * Builds one list row's visual tree in code, with no XAML: a white StackLayout that holds a
 * four-column, four-row Grid, followed by a separator. The labels and icons bind to the row item's
 * properties (CaseNumber, SubCategoryName, AccountName, RequesterEmail, CreatedDate, IsSelected).
 * The tap command and one visibility condition bind through this view's own BindingContext instead
 * of the item's. Colors, fonts, converters and the separator style come from FindTemplateResource,
 * which checks the view's Resources before the application's.
 */
using Fenmetor.BribeTec.Client.Views.CustomControls;

using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Fenmetor.BribeTec.Client.Views.Tickets
{
    public partial class ViewAllTicketsCoreView : ContentView
    {
        /// <summary>
        /// Each call returns a fresh tree, so every row gets its own controls, triggers and name
        /// scope. Resources are looked up once, while the tree is built, so a later change to those
        /// keys does not reach an existing row. The one exception is the case number color, which
        /// uses a dynamic resource.
        /// </summary>
        private object LoadTicketItemTemplate()
        {
            var itemLayout = new StackLayout();
            var resultItemGrid = new Grid();

            // A new NameScope per call keeps the name "ResultItemGrid" unique within this row's
            // tree, even though every row registers the same name.
            var nameScope = new NameScope();
            NameScope.SetNameScope(itemLayout, nameScope);
            ((INameScope)nameScope).RegisterName("ResultItemGrid", resultItemGrid);
            // The grid was just created, so StyleId is null here and always gets the same value as
            // the registered name.
            if (resultItemGrid.StyleId == null)
            {
                resultItemGrid.StyleId = "ResultItemGrid";
            }

            itemLayout.Padding = new Thickness(0);
            itemLayout.AutomationId = "AccordionItemTemplate";
            itemLayout.BackgroundColor = Color.White;
            itemLayout.Spacing = 0;

            // Source is this view, so the command path resolves against the view's BindingContext
            // rather than the row item. The parameter path "." then hands the row item itself to
            // that command.
            var tapGesture = new TapGestureRecognizer();
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SelectTicketCommand", source: this));
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            tapGesture.NumberOfTapsRequired = 1;
            itemLayout.GestureRecognizers.Add(tapGesture);

            resultItemGrid.Padding = new Thickness(16, 0);
            resultItemGrid.BackgroundColor = Color.White;
            resultItemGrid.ColumnSpacing = 16;
            resultItemGrid.RowSpacing = 0;
            // Only the two middle columns share leftover width, equally. For example, if 300 units
            // remain after the Auto columns, the padding and the 16-unit gaps, each star column
            // gets 150.
            resultItemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            resultItemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            resultItemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            resultItemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            resultItemGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            resultItemGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            resultItemGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            resultItemGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var checkedIcon = new FontIcon();
            // Spanning all four rows with centered alignment keeps the checkbox icon vertically
            // centered against the whole text block.
            Grid.SetRow(checkedIcon, 0);
            Grid.SetRowSpan(checkedIcon, 4);
            Grid.SetColumn(checkedIcon, 0);
            checkedIcon.AutomationId = "CheckedIcon";
            checkedIcon.FontSize = 20;
            checkedIcon.SetValue(FontIcon.IconProperty, "th-square");
            checkedIcon.TextColor = (Color)FindTemplateResource("SubTextColor");
            checkedIcon.VerticalOptions = LayoutOptions.Center;
            // While the item's IsSelected matches the trigger value, the icon and its color switch
            // to the checked look. When it stops matching, the trigger restores the values set
            // above.
            var selectedTrigger = new DataTrigger(typeof(FontIcon))
            {
                Binding = new Binding("IsSelected", BindingMode.OneWay),
                Value = "True"
            };
            selectedTrigger.Setters.Add(new Setter { Property = FontIcon.IconProperty, Value = "th-check-square" });
            // The setter value is read from resources now, at build time, not when the trigger
            // fires.
            selectedTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = FindTemplateResource("Primary") });
            checkedIcon.Triggers.Add(selectedTrigger);
            resultItemGrid.Children.Add(checkedIcon);

            var caseNumberLabel = new Label();
            Grid.SetRow(caseNumberLabel, 0);
            Grid.SetColumn(caseNumberLabel, 1);
            caseNumberLabel.AutomationId = "CaseNumber";
            caseNumberLabel.FontFamily = (string)FindTemplateResource("CatamaranSemiBold");
            caseNumberLabel.FontSize = 13;
            caseNumberLabel.LineBreakMode = LineBreakMode.TailTruncation;
            caseNumberLabel.SetBinding(Label.TextProperty, new Binding("CaseNumber"));
            // Unlike the other colors, this one is a dynamic resource, so it follows later changes
            // to the "Primary" key.
            caseNumberLabel.SetDynamicResource(Label.TextColorProperty, "Primary");
            caseNumberLabel.VerticalOptions = LayoutOptions.Center;
            resultItemGrid.Children.Add(caseNumberLabel);

            var subCategoryLabel = new Label();
            Grid.SetRow(subCategoryLabel, 1);
            Grid.SetColumn(subCategoryLabel, 1);
            Grid.SetColumnSpan(subCategoryLabel, 2);
            subCategoryLabel.AutomationId = "SubCategory";
            subCategoryLabel.FontFamily = (string)FindTemplateResource("CatamaranSemiBold");
            subCategoryLabel.FontSize = 15;
            subCategoryLabel.LineBreakMode = LineBreakMode.TailTruncation;
            subCategoryLabel.SetBinding(Label.TextProperty, new Binding("SubCategoryName"));
            subCategoryLabel.TextColor = (Color)FindTemplateResource("MainTextColor");
            subCategoryLabel.VerticalOptions = LayoutOptions.Center;
            resultItemGrid.Children.Add(subCategoryLabel);

            var accountNameLabel = new Label();
            Grid.SetRow(accountNameLabel, 2);
            Grid.SetColumn(accountNameLabel, 1);
            Grid.SetColumnSpan(accountNameLabel, 2);
            accountNameLabel.AutomationId = "AccountName";
            accountNameLabel.FontFamily = (string)FindTemplateResource("CatamaranMedium");
            accountNameLabel.FontSize = 13;
            // The label starts hidden and only the MultiTrigger below can show it. That happens
            // only when both conditions yield "True": the view's BindingContext.Category through
            // EqualToParameterConverter with parameter "Centre", and the item's AccountName
            // through StringNotNullOrEmptyBoolConverter. If either condition fails, the label
            // stays hidden and its row collapses to zero height, because row heights are Auto.
            accountNameLabel.IsVisible = false;
            accountNameLabel.LineBreakMode = LineBreakMode.TailTruncation;
            accountNameLabel.SetBinding(Label.TextProperty, new Binding("AccountName"));
            accountNameLabel.TextColor = (Color)FindTemplateResource("SubTextColor");
            accountNameLabel.VerticalOptions = LayoutOptions.Start;
            var accountNameTrigger = new MultiTrigger(typeof(Label));
            accountNameTrigger.Conditions.Add(new BindingCondition
            {
                Binding = new Binding(
                    "BindingContext.Category",
                    converter: (IValueConverter)FindTemplateResource("EqualToParameterConverter"),
                    converterParameter: "Centre",
                    source: this),
                Value = "True"
            });
            accountNameTrigger.Conditions.Add(new BindingCondition
            {
                Binding = new Binding(
                    "AccountName",
                    converter: (IValueConverter)FindTemplateResource("StringNotNullOrEmptyBoolConverter")),
                Value = "True"
            });
            accountNameTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
            accountNameLabel.Triggers.Add(accountNameTrigger);
            resultItemGrid.Children.Add(accountNameLabel);

            // Unlike the account name, no trigger hides this label, so row 3 keeps its place in
            // the grid even when RequesterEmail is empty.
            var requesterEmailLabel = new Label();
            Grid.SetRow(requesterEmailLabel, 3);
            Grid.SetColumn(requesterEmailLabel, 1);
            Grid.SetColumnSpan(requesterEmailLabel, 2);
            requesterEmailLabel.AutomationId = "RequesterEmail";
            requesterEmailLabel.FontFamily = (string)FindTemplateResource("CatamaranMedium");
            requesterEmailLabel.FontSize = 13;
            requesterEmailLabel.LineBreakMode = LineBreakMode.TailTruncation;
            requesterEmailLabel.SetBinding(Label.TextProperty, new Binding("RequesterEmail"));
            requesterEmailLabel.TextColor = (Color)FindTemplateResource("SubTextColor");
            requesterEmailLabel.VerticalOptions = LayoutOptions.Start;
            resultItemGrid.Children.Add(requesterEmailLabel);

            // The label sits in the last Auto column, so that column grows to the width of the
            // date text, and the star columns shrink to make room.
            var createdDateLabel = new Label();
            Grid.SetRow(createdDateLabel, 0);
            Grid.SetColumn(createdDateLabel, 3);
            createdDateLabel.AutomationId = "CreatedDate";
            createdDateLabel.FontFamily = (string)FindTemplateResource("CatamaranMedium");
            createdDateLabel.FontSize = 13;
            createdDateLabel.HorizontalOptions = LayoutOptions.End;
            createdDateLabel.LineBreakMode = LineBreakMode.TailTruncation;
            createdDateLabel.TextColor = (Color)FindTemplateResource("SubTextColor");
            createdDateLabel.VerticalOptions = LayoutOptions.Start;
            // A FormattedString lets fixed text and bound text share one label: the literal prefix
            // comes first, then a span whose text is CreatedDate passed through
            // DateTimeFormatConverter.
            var createdDateText = new FormattedString();
            createdDateText.Spans.Add(new Span { Text = "Created on " });
            var createdDateSpan = new Span();
            createdDateSpan.SetBinding(Span.TextProperty, new Binding(
                "CreatedDate",
                converter: (IValueConverter)FindTemplateResource("DateTimeFormatConverter")));
            createdDateText.Spans.Add(createdDateSpan);
            createdDateLabel.FormattedText = createdDateText;
            resultItemGrid.Children.Add(createdDateLabel);

            var expandIcon = new FontIcon();
            Grid.SetRow(expandIcon, 0);
            Grid.SetRowSpan(expandIcon, 3);
            Grid.SetColumn(expandIcon, 3);
            expandIcon.FontSize = 20;
            expandIcon.SetValue(FontIcon.IconProperty, "thl-carret-down");
            expandIcon.IsVisible = false;
            expandIcon.TextColor = (Color)FindTemplateResource("SubTextColor");
            expandIcon.VerticalOptions = LayoutOptions.Center;
            resultItemGrid.Children.Add(expandIcon);

            // The grid is added before the separator, so in the vertical StackLayout the separator
            // is drawn below the row content. Spacing 0 leaves no gap between them.
            itemLayout.Children.Add(resultItemGrid);

            var separator = new BoxView();
            separator.Style = (Style)FindTemplateResource("Separator");
            itemLayout.Children.Add(separator);

            return itemLayout;
        }

        /// <summary>
        /// The lookup order lets resources defined on this view override application-level
        /// resources with the same key. The null check on Resources guards the first lookup, and
        /// any key not found there falls through to Application.Current.Resources.
        /// </summary>
        private object FindTemplateResource(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
            {
                return value;
            }

            return Application.Current.Resources[key];
        }
    }
}
