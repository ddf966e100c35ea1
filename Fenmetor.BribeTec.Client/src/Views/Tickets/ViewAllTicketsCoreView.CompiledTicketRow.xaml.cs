/*
 * Builds one ticket row for a list in code: a transparent cell holding a white stack with a
 * four-column, four-row grid of ticket labels and a separator. A tap on the row runs a command
 * taken from the enclosing view, with the row's own item as its parameter. LoadDataTemplate builds
 * the row and uses two helpers that walk parentValues in order: FindReference looks up a named
 * element, and GetResource looks up a resource key before falling back to the application's
 * resources. Both helpers throw KeyNotFoundException when nothing matches, so a missing name or
 * key fails while the row is being built instead of leaving an empty value.
 */
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Fenmetor.BribeTec.Client.Views.Tickets
{
    public partial class ViewAllTicketsCoreView : ContentView
    {
        private sealed partial class bi
        {
            /// <summary>
            /// Each call creates every control, trigger and binding anew, so rows share no visual
            /// state; they share only the objects that GetResource returns.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new CustomControls.ViewCellTransparent();
                var stackLayout = new StackLayout();
                var grid = new Grid();

                // The scope is attached to the cell and the grid is registered in it, so looking
                // up "ResultItemGrid" from inside this row finds this row's grid and not another
                // row's.
                INameScope nameScope = new NameScope();
                NameScope.SetNameScope(cell, nameScope);
                nameScope.RegisterName("ResultItemGrid", grid);
                if (grid.StyleId == null) grid.StyleId = "ResultItemGrid";

                cell.IsEnabled = true;
                stackLayout.BackgroundColor = Color.White;
                stackLayout.Spacing = 0d;

                var tapGesture = new TapGestureRecognizer();
                // The command comes from the binding context of the element named
                // "ViewAllTicketsCoreViewInstance", not from the row item. FindReference resolves
                // that element now, so the name must already be reachable through parentValues
                // when the row is built.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.SelectTicketCommand", source: FindReference("ViewAllTicketsCoreViewInstance")));
                // The "." path passes the row's whole binding context, the tapped ticket item, as
                // the command parameter.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                tapGesture.NumberOfTapsRequired = 1;
                stackLayout.GestureRecognizers.Add(tapGesture);

                grid.Padding = new Thickness(16d, 0d);
                grid.BackgroundColor = Color.White;
                grid.ColumnSpacing = 16d;
                grid.RowSpacing = 0d;
                // Column 0 sizes to the icon, and columns 1 and 2 split the remaining width
                // equally. Row 0 therefore holds the case number on the left half and the created
                // date on the right half.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var checkedIcon = new CustomControls.FontIcon();
                // Spanning all four rows and centring vertically keeps the icon in the middle of
                // the text block, however many rows have content.
                Grid.SetRow(checkedIcon, 0);
                Grid.SetRowSpan(checkedIcon, 4);
                Grid.SetColumn(checkedIcon, 0);
                checkedIcon.AutomationId = "CheckedIcon";
                checkedIcon.FontSize = 20d;
                checkedIcon.SetValue(CustomControls.FontIcon.IconProperty, "th-square");
                checkedIcon.TextColor = (Color)GetResource("SubTextColor");
                checkedIcon.VerticalOptions = LayoutOptions.Center;
                // The trigger compares IsSelected with the string "True". While it matches, the
                // icon becomes "th-check-square" in the "Primary" colour. When it stops matching,
                // the trigger's setters are undone and "th-square" in "SubTextColor" returns.
                var selectedTrigger = new DataTrigger(typeof(CustomControls.FontIcon))
                {
                    Binding = new Binding("IsSelected", BindingMode.OneWay),
                    Value = "True"
                };
                selectedTrigger.Setters.Add(new Setter { Property = CustomControls.FontIcon.IconProperty, Value = "th-check-square" });
                selectedTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = GetResource("Primary") });
                checkedIcon.Triggers.Add(selectedTrigger);
                grid.Children.Add(checkedIcon);

                var caseNumberLabel = new Label();
                Grid.SetRow(caseNumberLabel, 0);
                Grid.SetColumn(caseNumberLabel, 1);
                caseNumberLabel.AutomationId = "CaseNumber";
                caseNumberLabel.FontFamily = (string)GetResource("CatamaranSemiBold");
                caseNumberLabel.FontSize = 13d;
                caseNumberLabel.LineBreakMode = LineBreakMode.TailTruncation;
                caseNumberLabel.SetBinding(Label.TextProperty, new Binding("CaseNumber"));
                // This colour is a dynamic resource, so it follows later changes to "Primary". The
                // other labels read their colour once through GetResource.
                caseNumberLabel.SetDynamicResource(Label.TextColorProperty, "Primary");
                caseNumberLabel.VerticalOptions = LayoutOptions.Center;
                grid.Children.Add(caseNumberLabel);

                var subCategoryLabel = new Label();
                Grid.SetRow(subCategoryLabel, 1);
                Grid.SetColumn(subCategoryLabel, 1);
                // Spanning columns 1 and 2 gives the sub-category the full text width instead of
                // half of it.
                Grid.SetColumnSpan(subCategoryLabel, 2);
                subCategoryLabel.AutomationId = "SubCategory";
                subCategoryLabel.FontFamily = (string)GetResource("CatamaranSemiBold");
                subCategoryLabel.FontSize = 15d;
                subCategoryLabel.LineBreakMode = LineBreakMode.TailTruncation;
                subCategoryLabel.SetBinding(Label.TextProperty, new Binding("SubCategoryName"));
                subCategoryLabel.TextColor = (Color)GetResource("MainTextColor");
                subCategoryLabel.VerticalOptions = LayoutOptions.Center;
                grid.Children.Add(subCategoryLabel);

                var accountNameLabel = new Label();
                Grid.SetRow(accountNameLabel, 2);
                Grid.SetColumn(accountNameLabel, 1);
                Grid.SetColumnSpan(accountNameLabel, 2);
                accountNameLabel.AutomationId = "AccountName";
                accountNameLabel.FontFamily = (string)GetResource("CatamaranMedium");
                accountNameLabel.FontSize = 13d;
                // The label starts hidden, and the MultiTrigger below shows it only while both
                // conditions give "True". For example, a Category that matches "Centre" through
                // EqualToParameterConverter with an empty AccountName leaves the label hidden.
                accountNameLabel.IsVisible = false;
                accountNameLabel.LineBreakMode = LineBreakMode.TailTruncation;
                accountNameLabel.SetBinding(Label.TextProperty, new Binding("AccountName"));
                accountNameLabel.TextColor = (Color)GetResource("SubTextColor");
                accountNameLabel.VerticalOptions = LayoutOptions.Start;
                var accountNameTrigger = new MultiTrigger(typeof(Label));
                accountNameTrigger.Conditions.Add(new BindingCondition
                {
                    Binding = new Binding("BindingContext.Category",
                        converter: (IValueConverter)GetResource("EqualToParameterConverter"),
                        converterParameter: "Centre",
                        source: FindReference("ViewAllTicketsCoreViewInstance")),
                    Value = "True"
                });
                accountNameTrigger.Conditions.Add(new BindingCondition
                {
                    Binding = new Binding("AccountName", converter: (IValueConverter)GetResource("StringNotNullOrEmptyBoolConverter")),
                    Value = "True"
                });
                accountNameTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
                accountNameLabel.Triggers.Add(accountNameTrigger);
                grid.Children.Add(accountNameLabel);

                var requesterEmailLabel = new Label();
                // With no column span, the email is limited to column 1's width and is
                // tail-truncated beyond it.
                Grid.SetRow(requesterEmailLabel, 3);
                Grid.SetColumn(requesterEmailLabel, 1);
                requesterEmailLabel.AutomationId = "RequesterEmail";
                requesterEmailLabel.FontFamily = (string)GetResource("CatamaranMedium");
                requesterEmailLabel.FontSize = 13d;
                requesterEmailLabel.LineBreakMode = LineBreakMode.TailTruncation;
                requesterEmailLabel.SetBinding(Label.TextProperty, new Binding("RequesterEmail"));
                requesterEmailLabel.TextColor = (Color)GetResource("SubTextColor");
                requesterEmailLabel.VerticalOptions = LayoutOptions.Start;
                grid.Children.Add(requesterEmailLabel);

                var createdDateLabel = new Label();
                Grid.SetRow(createdDateLabel, 0);
                Grid.SetColumn(createdDateLabel, 2);
                createdDateLabel.AutomationId = "CreatedDate";
                createdDateLabel.FontFamily = (string)GetResource("CatamaranMedium");
                createdDateLabel.FontSize = 13d;
                createdDateLabel.HorizontalOptions = LayoutOptions.End;
                createdDateLabel.LineBreakMode = LineBreakMode.TailTruncation;
                createdDateLabel.TextColor = (Color)GetResource("SubTextColor");
                createdDateLabel.VerticalOptions = LayoutOptions.Start;
                // The text is a fixed "Created on " span followed by a span bound to CreatedDate
                // through DateTimeFormatConverter; only the second span changes with the data.
                var createdDateText = new FormattedString();
                createdDateText.Spans.Add(new Span { Text = "Created on " });
                var createdDateSpan = new Span();
                createdDateSpan.SetBinding(Span.TextProperty,
                    new Binding("CreatedDate", converter: (IValueConverter)GetResource("DateTimeFormatConverter")));
                createdDateText.Spans.Add(createdDateSpan);
                createdDateLabel.FormattedText = createdDateText;
                grid.Children.Add(createdDateLabel);

                stackLayout.Children.Add(grid);

                var separator = new BoxView();
                // The cast throws InvalidCastException if the "Separator" key holds something
                // other than a Style.
                separator.Style = (Style)GetResource("Separator");
                stackLayout.Children.Add(separator);

                cell.View = stackLayout;
                return cell;
            }

            /// <summary>
            /// Parents are visited in parentValues order, and the first non-null match wins.
            /// Parents that are not bindable, or that have no name scope, are skipped through the
            /// null-conditional call.
            /// </summary>
            private object FindReference(string name)
            {
                foreach (object parent in parentValues)
                {
                    if (parent is BindableObject bindable)
                    {
                        INameScope scope = NameScope.GetNameScope(bindable);
                        object value = scope?.FindByName(name);
                        if (value != null)
                            return value;
                    }
                }

                throw new KeyNotFoundException($"Can not find the object referenced by `{name}`");
            }

            /// <summary>
            /// Lookup is nearest-first: for each parent, its own Resources are checked only when
            /// IsResourcesCreated is true, and then the parent itself is checked if it is a
            /// ResourceDictionary. A key defined in both a parent and the application therefore
            /// returns the parent's value.
            /// </summary>
            private object GetResource(string key)
            {
                object value;
                foreach (object parent in parentValues)
                {
                    if (parent is IResourcesProvider provider && provider.IsResourcesCreated
                        && provider.Resources.TryGetValue(key, out value))
                        return value;
                    if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out value))
                        return value;
                }

                // The application's resources are the last fallback, and a null
                // Application.Current is skipped rather than dereferenced.
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                    return value;

                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}
