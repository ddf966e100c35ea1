/*
 * Builds the contact details page in code. A header shows company and status, a scrolling grid
 * holds one-way bound entries that ignore touch, and a toolbar offers company, edit and close
 * commands. Resources resolve from the page dictionary first, then the application's.
 */
namespace Fenmetor.BribeTec.Client.Views
{
    using System.Collections.Generic;
    using Behaviors;
    using Converters;
    using Core.ViewModels;
    using Common.Models;
    using Pages;
    using CustomControls;
    using Resources;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Toolbar = CustomControls.Toolbar;
    using ToolbarItem = CustomControls.ToolbarItem;

    public partial class ContactDetailsView
    {
        private void InitializeComponent()
        {
            var headerInfoStyle = new Style(typeof(Label));
            headerInfoStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = FindResource("CatamaranBold") });
            headerInfoStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 16d });
            headerInfoStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = new Xamarin.Forms.Internals.DynamicResource("Primary") });

            var primaryEmailConverter = new PrimaryEmailConverter();
            var contactStatusToDescriptionConverter = new ContactStatusToDescriptionConverter();

            var entryHeight = new OnPlatform<double>();
            entryHeight.Platforms.Add(new On { Platform = new List<string> { "iOS" }, Value = 36d });
            entryHeight.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = 50d });
            entryHeight.Platforms.Add(new On { Platform = new List<string> { "UWP" }, Value = 50d });

            Resources = new ResourceDictionary
            {
                { "HeaderInfoStyle", headerInfoStyle },
                { "SelectedSegmentVisibilityConverter", new SelectedSegmentVisibilityConverter() },
                { "PrimaryEmailConverter", primaryEmailConverter },
                { "ContactTypeToIconConverter", new ContactTypeToIconConverter() },
                { "ContactStatusToDescriptionConverter", contactStatusToDescriptionConverter },
                { "EntryHeight", entryHeight },
            };

            SetBinding(Page.TitleProperty, "Title");
            AutomationId = "ContactDetailsPage";
            BackgroundColor = Color.White;
            SetBinding(BaseContentPage.IsBusyProperty, "IsBusy");

            var rootGrid = new Grid
            {
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto },
                },
            };

            var customerContextView = new ContextView
            {
                AutomationId = "CustomerContextMenuItem",
                Style = (Style)FindResource("CustomerContextViewStyle"),
            };
            customerContextView.SetBinding(ContextView.TitleProperty, "Company.AccountName");
            customerContextView.SetBinding(ContextView.DescriptionProperty, new Binding("Company.AccountEmails", converter: primaryEmailConverter));
            rootGrid.Children.Add(customerContextView);

            var detailsGrid = new Grid
            {
                Padding = new Thickness(16, 8, 16, 16),
                ColumnSpacing = 8,
                RowSpacing = 8,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                },
            };

            var statusLayout = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 8),
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 0,
            };
            Grid.SetRow(statusLayout, 0);
            Grid.SetColumn(statusLayout, 0);
            Grid.SetColumnSpan(statusLayout, 3);

            var isActiveLabel = new Label
            {
                AutomationId = "IsActive",
                HorizontalOptions = LayoutOptions.Center,
            };
            isActiveLabel.SetDynamicResource(VisualElement.StyleProperty, "HeaderInfoStyle");
            isActiveLabel.SetBinding(Label.TextProperty, new Binding("Contact.IsActive", converter: contactStatusToDescriptionConverter));
            statusLayout.Children.Add(isActiveLabel);
            detailsGrid.Children.Add(statusLayout);

            FloatingLabelEntry CreateEntry(string automationId, int row, int column, int columnSpan, string placeholderKey, string path)
            {
                var entry = new FloatingLabelEntry
                {
                    AutomationId = automationId,
                    HeightRequest = entryHeight,
                    InputTransparent = true,
                    Placeholder = Translate(placeholderKey),
                    Style = (Style)FindResource("FloatingLabelEntryStyle"),
                };
                entry.SetBinding(Entry.TextProperty, path, BindingMode.OneWay);
                Grid.SetRow(entry, row);
                Grid.SetColumn(entry, column);
                Grid.SetColumnSpan(entry, columnSpan);
                return entry;
            }

            var salutationEntry = CreateEntry("Salutation", 1, 0, 1, "Title", "Contact.Salutation");
            salutationEntry.IsReadOnly = true;
            detailsGrid.Children.Add(salutationEntry);

            detailsGrid.Children.Add(CreateEntry("FirstName", 1, 1, 1, "FirstName", "Contact.FirstName"));
            detailsGrid.Children.Add(CreateEntry("LastName", 1, 2, 1, "LastName", "Contact.LastName"));
            detailsGrid.Children.Add(CreateEntry("JobTitle", 2, 0, 3, "JobTitle", "Contact.JobTitle"));
            detailsGrid.Children.Add(CreateEntry("Email", 3, 0, 3, "Email", "Contact.Email"));

            var mobilePhoneEntry = CreateEntry("MobilePhone", 4, 0, 3, "MobilePhoneNumber", "Contact.MobilePhone.Number");
            mobilePhoneEntry.Keyboard = Keyboard.Telephone;
            mobilePhoneEntry.VerticalOptions = LayoutOptions.Start;
            detailsGrid.Children.Add(mobilePhoneEntry);

            var phoneEntry = CreateEntry("Phone", 5, 0, 3, "PhoneNumber", "Contact.Phone");
            phoneEntry.Keyboard = Keyboard.Telephone;
            phoneEntry.VerticalOptions = LayoutOptions.Start;
            detailsGrid.Children.Add(phoneEntry);

            detailsGrid.Children.Add(CreateEntry("PreferredLanguageName", 6, 0, 3, "PreferredLanguage", "PreferredLanguage.Name"));

            var scrollView = new ScrollView { Content = detailsGrid };
            Grid.SetRow(scrollView, 1);
            rootGrid.Children.Add(scrollView);

            var toolbar = new Toolbar
            {
                AutomationId = "Toolbar",
                BackgroundColor = (Color)FindResource("CustomerCategoryToolbarBackgroundColor"),
                VerticalOptions = LayoutOptions.End,
            };
            Grid.SetRow(toolbar, 2);
            Toolbar = toolbar;

            var openCompanyItem = new ToolbarItem
            {
                AutomationId = "OpenCompanyDetails",
                DisabledColor = (Color)FindResource("ToolbarItemDisabledColor"),
                Text = Translate("Company"),
            };
            openCompanyItem.SetBinding(ToolbarItem.CommandProperty, "OpenCompanyDetailsCommand");
            openCompanyItem.SetValue(ToolbarItem.IconProperty, "thl-apartment");
            openCompanyItem.SetDynamicResource(ToolbarItem.ColorProperty, "Primary");
            toolbar.LeftItems.Add(openCompanyItem);

            var editItem = new ToolbarItem
            {
                AutomationId = "EditButton",
                DisabledColor = (Color)FindResource("ToolbarItemDisabledColor"),
                Text = Translate("Edit"),
            };
            editItem.SetBinding(ToolbarItem.CommandProperty, "EditContactCommand");
            editItem.SetValue(ToolbarItem.IconProperty, "th-pencil-create");
            editItem.SetDynamicResource(ToolbarItem.ColorProperty, "Primary");
            editItem.Behaviors.Add(new AuthorizeBehavior
            {
                Id = "200050200",
                UnauthorizedStyle = (Style)FindResource("ViewNotVisibleBecauseOfAccessModuleStyle"),
            });
            toolbar.LeftItems.Add(editItem);

            var closeItem = new ToolbarItem
            {
                AutomationId = "Close",
                DisabledBackgroundColor = (Color)FindResource("ToolbarItemDisabledColor"),
                Text = Translate("Close"),
            };
            closeItem.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
            closeItem.SetBinding(ToolbarItem.CommandProperty, "CloseCommand");
            closeItem.SetValue(ToolbarItem.DisabledColorProperty, Color.White);
            closeItem.SetValue(ToolbarItem.IconProperty, "th-times-circle");
            closeItem.SetValue(ToolbarItem.ColorProperty, Color.White);
            toolbar.RightItem = closeItem;

            rootGrid.Children.Add(toolbar);

            SetValue(BaseContentPage.ViewContentProperty, rootGrid);
        }

        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            object appValue = null;
            // Yields null when neither dictionary holds the key or no application exists.
            Application.Current?.Resources?.TryGetValue(key, out appValue);
            return appValue;
        }

        private static string Translate(string key)
        {
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }
    }
}
