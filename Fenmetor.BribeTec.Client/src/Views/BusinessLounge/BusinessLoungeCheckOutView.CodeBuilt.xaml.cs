/*
 * Builds the business lounge check-out page in code rather than XAML: a three-row grid with a
 * centre context, an account context, and a content area. The content area switches between
 * details and comments by IsCommentsView, and its toolbar is bound to view model commands.
 */
namespace Fenmetor.BribeTec.Client.Views.BusinessLounge
{
    using System.Collections.Generic;
    using Common;
    using Converters;
    using Core.ViewModels.BusinessLounge;
    using CustomControls;
    using Pages;
    using Resources;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// BusinessLoungeCheckOutView.
    /// </summary>
    public partial class BusinessLoungeCheckOutView : BaseContentPage, IView<BusinessLoungeCheckOutViewModel>
    {
        /// <summary>
        /// The same converter instance drives opposite visibility, so the details panel, the
        /// comment list and the check-out button hide whenever IsCommentsView is true.
        /// </summary>
        private void InitializeComponent()
        {
            var inverseBoolConverter = new InverseBoolConverter();
            Resources.Add("InverseBoolConverter", inverseBoolConverter);

            SetBinding(TitleProperty, "Title");
            AutomationId = "BusinessLoungeCheckoutRootView";
            BackgroundColor = Color.White;
            SetBinding(BaseContentPage.IsBusyProperty, "IsBusy");

            Resources.Add("EntryHeight", PerPlatform(36d, 50d, 50d));

            var floatingLabelEntryStyle = new Style(typeof(FloatingLabelEntry));
            floatingLabelEntryStyle.Setters.Add(new Setter { Property = Entry.FontSizeProperty, Value = 18d });
            floatingLabelEntryStyle.Setters.Add(new Setter { Property = Entry.TextColorProperty, Value = AppResource("MainTextColor") });
            floatingLabelEntryStyle.Setters.Add(new Setter { Property = Entry.PlaceholderColorProperty, Value = Color.Black });
            floatingLabelEntryStyle.Setters.Add(new Setter { Property = FloatingLabelEntry.AccentColorProperty, Value = Color.Black });
            floatingLabelEntryStyle.Setters.Add(new Setter { Property = Entry.FontFamilyProperty, Value = AppResource("CatamaranRegular") });
            Resources.Add("FloatingLabelEntryStyleCheckOut", floatingLabelEntryStyle);

            var rootGrid = new Grid { RowSpacing = 0 };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var centreContext = new ContextView { AutomationId = "ContextMenuItem" };
            centreContext.SetBinding(ContextView.TitleProperty, "CenterContext.Title");
            centreContext.SetBinding(ContextView.AdditionalDescriptionProperty, "CenterContext.Title");
            centreContext.SetBinding(
                ContextView.DescriptionProperty,
                new Binding("CenterContext.LocationNumber", stringFormat: Translate("CenterNumberBinding")));
            centreContext.SetBinding(
                VisualElement.IsVisibleProperty,
                new Binding("CenterContext", converter: (IValueConverter)AppResource("ObjectToBoolConverter"), converterParameter: "True"));
            centreContext.Style = (Style)AppResource("CentreContextViewStyle");
            rootGrid.Children.Add(centreContext);

            var accountContext = new ContextTwoColumnView { AutomationId = "TwoColumnContext" };
            Grid.SetRow(accountContext, 1);
            accountContext.SetBinding(ContextTwoColumnView.CompanyNameProperty, "Context.SelectedAccount.Name");
            accountContext.SetBinding(ContextTwoColumnView.CompanyWebSiteProperty, "Context.SelectedAccount.Description");
            accountContext.SetBinding(ContextTwoColumnView.ContactEmailProperty, "Context.AssociatedContact.Email");
            accountContext.SetBinding(ContextTwoColumnView.ContactNameProperty, "Context.AssociatedContact.FullName");
            accountContext.SeparatorColor = (Color)AppResource("CentreContextLineColor");
            rootGrid.Children.Add(accountContext);

            var contentGrid = new Grid
            {
                RowSpacing = 12,
                Padding = PerPlatform(new Thickness(14, 16, 14, 0), new Thickness(18, 16, 18, 0), new Thickness(14, 16, 14, 0)),
            };
            Grid.SetRow(contentGrid, 2);
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(55) });

            SegmentedButtons = new SegmentedButtonGroup
            {
                AutomationId = "SegmentedButtonGroup",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = PerPlatform(40d, 35d, 40d),
            };
            Grid.SetRow(SegmentedButtons, 0);
            SegmentedButtons.SetDynamicResource(SegmentedButtonGroup.BorderColorProperty, "Primary");
            SegmentedButtons.SetValue(SegmentedButtonGroup.CornerRadiusProperty, 3);
            SegmentedButtons.SetValue(SegmentedButtonGroup.OffColorProperty, Color.White);
            SegmentedButtons.SetDynamicResource(SegmentedButtonGroup.OnColorProperty, "Primary");
            SegmentedButtons.SetBinding(SegmentedButtonGroup.SelectedIndexProperty, new Binding("SelectedBookingView", BindingMode.TwoWay));

            var segmentLabelStyle = new Style(typeof(Label));
            segmentLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = AppResource("BaseFontSize") });
            segmentLabelStyle.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
            SegmentedButtons.LabelStyle = segmentLabelStyle;

            var detailsButton = new SegmentedButton { AutomationId = "DetailsButton" };
            detailsButton.Text = Translate("Details");
            SegmentedButtons.SegmentedButtons.Add(detailsButton);

            var commentsButton = new SegmentedButton { AutomationId = "CommentsButton" };
            commentsButton.SetBinding(Label.TextProperty, new Binding("CommentsCount", stringFormat: Translate("LblCommentsCount")));
            SegmentedButtons.SegmentedButtons.Add(commentsButton);

            contentGrid.Children.Add(SegmentedButtons);

            var detailsLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 4,
                Padding = PerPlatform(new Thickness(4, 0, 4, 0), new Thickness(0), new Thickness(4, 0, 4, 0)),
            };
            Grid.SetRow(detailsLayout, 1);
            detailsLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCommentsView", converter: inverseBoolConverter));

            var membershipLayout = new StackLayout
            {
                Margin = new Thickness(0, 10, 0, 0),
                Orientation = StackOrientation.Horizontal,
                Spacing = 4,
            };

            var membershipIcon = new FontIcon { HorizontalOptions = LayoutOptions.Start };
            membershipIcon.SetValue(Label.FontSizeProperty, 24d);
            membershipIcon.SetValue(FontIcon.IconProperty, "th-credit-card-2");
            membershipIcon.SetDynamicResource(Label.TextColorProperty, "Primary");
            membershipLayout.Children.Add(membershipIcon);

            var membershipTypeLabel = new Label
            {
                AutomationId = "MembershipType",
                FontFamily = (string)AppResource("CatamaranSemiBold"),
                FontSize = 16,
                HorizontalOptions = LayoutOptions.Start,
            };
            membershipTypeLabel.SetBinding(Label.TextProperty, "MembershipType");
            membershipTypeLabel.SetDynamicResource(Label.TextColorProperty, "Primary");
            membershipLayout.Children.Add(membershipTypeLabel);

            detailsLayout.Children.Add(membershipLayout);

            var amountEntry = new CurrencyFloatingLabelEntry
            {
                Margin = new Thickness(0, 8, 0, 0),
                AutomationId = "AmountEntry",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsEnabled = false,
                VerticalOptions = LayoutOptions.Center,
            };
            amountEntry.SetBinding(CurrencyFloatingLabelEntry.CurrencySymbolProperty, "CurrencySymbol");
            amountEntry.SetBinding(CurrencyFloatingLabelEntry.DecimalPlacesLimitProperty, "FormatPrice");
            amountEntry.SetValue(CurrencyFloatingLabelEntry.ImmediateParseProperty, true);
            amountEntry.Placeholder = Translate("LblBussinesLoungeDayPassAmount");
            amountEntry.SetBinding(CurrencyFloatingLabelEntry.ValueProperty, "Amount");
            detailsLayout.Children.Add(amountEntry);

            var quantityEntry = new CurrencyFloatingLabelEntry
            {
                Margin = new Thickness(0, 8, 0, 0),
                AutomationId = "QuantityCurrencyFloatingLabel",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsEnabled = false,
                VerticalOptions = LayoutOptions.Center,
            };
            quantityEntry.SetValue(CurrencyFloatingLabelEntry.CurrencySymbolProperty, string.Empty);
            quantityEntry.SetValue(CurrencyFloatingLabelEntry.DecimalPlacesLimitProperty, 0);
            quantityEntry.SetValue(CurrencyFloatingLabelEntry.ImmediateParseProperty, true);
            quantityEntry.Placeholder = Translate("LblQuantity");
            quantityEntry.SetBinding(CurrencyFloatingLabelEntry.ValueProperty, "Quantity");
            detailsLayout.Children.Add(quantityEntry);

            var totalGrid = new Grid();
            totalGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var totalPriceEntry = new CurrencyFloatingLabelEntry
            {
                Margin = new Thickness(0, 8, 0, 0),
                AutomationId = "TotalPriceEntry",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsEnabled = false,
                VerticalOptions = LayoutOptions.Center,
            };
            totalPriceEntry.SetBinding(CurrencyFloatingLabelEntry.CurrencySymbolProperty, "CurrencySymbol");
            totalPriceEntry.SetBinding(CurrencyFloatingLabelEntry.DecimalPlacesLimitProperty, "FormatPrice");
            totalPriceEntry.SetValue(CurrencyFloatingLabelEntry.ImmediateParseProperty, true);
            totalPriceEntry.Placeholder = Translate("LblTotalSCase");
            totalPriceEntry.SetBinding(CurrencyFloatingLabelEntry.ValueProperty, "Total");
            totalGrid.Children.Add(totalPriceEntry);

            var totalPriceIndicator = new ActivityIndicator
            {
                Margin = new Thickness(0, 20, 10, -5),
                HeightRequest = 20,
                WidthRequest = 22,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Color = Color.FromHex("#99B5CC"),
            };
            Grid.SetRow(totalPriceIndicator, 0);
            totalPriceIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "TotalPriceIsChanging");
            totalGrid.Children.Add(totalPriceIndicator);

            detailsLayout.Children.Add(totalGrid);

            var startTimeLayout = new StackLayout
            {
                Margin = new Thickness(0, 8, 0, 0),
                HorizontalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                Spacing = 4,
            };

            var startTimeCaption = new Label
            {
                AutomationId = "StartTimeFormatted",
                HorizontalOptions = LayoutOptions.Start,
                Text = Translate("StartTime", "{0} :"),
            };
            startTimeLayout.Children.Add(startTimeCaption);

            var startTimeLabel = new Label
            {
                AutomationId = "StartTime",
                HorizontalOptions = LayoutOptions.Start,
            };
            startTimeLabel.SetBinding(Label.TextProperty, "StartTime");
            startTimeLayout.Children.Add(startTimeLabel);

            detailsLayout.Children.Add(startTimeLayout);
            contentGrid.Children.Add(detailsLayout);

            var commentsLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = PerPlatform(new Thickness(4, 16, 4, 0), new Thickness(0), new Thickness(4, 16, 4, 0)),
            };
            Grid.SetRow(commentsLayout, 1);
            commentsLayout.SetBinding(VisualElement.IsVisibleProperty, "IsCommentsView");

            var noCommentsLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            Grid.SetRow(noCommentsLayout, 0);
            noCommentsLayout.SetBinding(VisualElement.IsVisibleProperty, "IsCommentsCollectionEmpty");

            var noCommentsLabel = new Label
            {
                AutomationId = "NoCommentsLabel",
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = Translate("NoCommentsInfo"),
            };
            noCommentsLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryDefault");
            noCommentsLayout.Children.Add(noCommentsLabel);

            commentsLayout.Children.Add(noCommentsLayout);

            Comments = new ListView
            {
                Margin = new Thickness(0),
                AutomationId = "Comments",
                BackgroundColor = Color.White,
                HasUnevenRows = false,
                IsPullToRefreshEnabled = false,
                RowHeight = 62,
                SeparatorColor = Color.Transparent,
                Style = (Style)AppResource("List"),
                VerticalOptions = LayoutOptions.StartAndExpand,
            };
            Grid.SetRow(Comments, 1);
            Comments.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCommentsCollectionEmpty", converter: inverseBoolConverter));
            Comments.SetBinding(ListView.ItemsSourceProperty, "Comments");
            var commentsTemplateLoader = new CommentsTemplateLoader
            {
                parentValues = new object[] { Comments, commentsLayout, contentGrid, rootGrid, this },
                root = this,
            };
            Comments.ItemTemplate = new DataTemplate(commentsTemplateLoader.LoadDataTemplate);
            commentsLayout.Children.Add(Comments);

            contentGrid.Children.Add(commentsLayout);
            rootGrid.Children.Add(contentGrid);

            Toolbar = new CustomControls.Toolbar
            {
                AutomationId = "Toolbar",
                BackgroundColor = (Color)AppResource("CentreCategoryToolbarBackgroundColor"),
                VerticalOptions = LayoutOptions.End,
            };
            Grid.SetRow(Toolbar, 2);

            var serviceButton = new CustomControls.ToolbarItem { AutomationId = "ServiceButton", IsEnabled = true };
            serviceButton.SetBinding(CustomControls.ToolbarItem.CommandProperty, "ServiceCommand");
            serviceButton.SetValue(CustomControls.ToolbarItem.IconProperty, "thl-optional");
            serviceButton.Text = Translate("LblService");
            serviceButton.SetDynamicResource(CustomControls.ToolbarItem.ColorProperty, "Primary");
            Toolbar.LeftItems.Add(serviceButton);

            var paymentButton = new CustomControls.ToolbarItem { AutomationId = "PaymentButton" };
            paymentButton.SetBinding(CustomControls.ToolbarItem.CommandProperty, "PaymentCommand");
            paymentButton.DisabledColor = (Color)AppResource("ToolbarItemDisabledColor");
            paymentButton.SetValue(CustomControls.ToolbarItem.IconProperty, "thl-payment-1");
            paymentButton.Text = Translate("Payment");
            paymentButton.SetDynamicResource(CustomControls.ToolbarItem.ColorProperty, "Primary");
            Toolbar.LeftItems.Add(paymentButton);

            var membershipButton = new CustomControls.ToolbarItem { AutomationId = "MembershipButton", IsEnabled = true };
            membershipButton.SetBinding(CustomControls.ToolbarItem.CommandProperty, "MembershipCommand");
            membershipButton.DisabledColor = (Color)AppResource("ToolbarItemDisabledColor");
            membershipButton.SetValue(CustomControls.ToolbarItem.IconProperty, "thl-show-detail");
            membershipButton.Text = Translate("LblMembership");
            membershipButton.SetDynamicResource(CustomControls.ToolbarItem.ColorProperty, "Primary");
            Toolbar.LeftItems.Add(membershipButton);

            var continueButton = new CustomControls.ToolbarItem { AutomationId = "ContinueButton" };
            continueButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
            continueButton.SetBinding(CustomControls.ToolbarItem.CommandProperty, "ContinueCommand");
            continueButton.DisabledBackgroundColor = (Color)AppResource("ToolbarItemDisabledColor");
            continueButton.SetValue(CustomControls.ToolbarItem.DisabledColorProperty, Color.White);
            continueButton.SetValue(CustomControls.ToolbarItem.IconProperty, "thl-arrow-circle-right");
            continueButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCommentsView", converter: inverseBoolConverter));
            continueButton.Text = Translate("LblCheckOut");
            continueButton.SetValue(CustomControls.ToolbarItem.ColorProperty, Color.White);
            Toolbar.RightItem = continueButton;

            rootGrid.Children.Add(Toolbar);

            SetValue(BaseContentPage.ViewContentProperty, rootGrid);
        }

        private static object AppResource(string key)
        {
            return Application.Current.Resources[key];
        }

        private static string Translate(string key, string stringFormat = null)
        {
            var extension = new TranslateExtension { Text = key };
            if (stringFormat != null)
            {
                extension.StringFormat = stringFormat;
            }

            // The null service provider means translation relies on the extension needing no XAML
            // context.
            return (string)((IMarkupExtension)extension).ProvideValue(null);
        }

        private static OnPlatform<T> PerPlatform<T>(T iOS, T android, T uwp)
        {
            // One value each for iOS, Android and UWP.
            var values = new OnPlatform<T>();
            values.Platforms.Add(new On { Platform = new List<string> { Device.iOS }, Value = iOS });
            values.Platforms.Add(new On { Platform = new List<string> { Device.Android }, Value = android });
            values.Platforms.Add(new On { Platform = new List<string> { Device.UWP }, Value = uwp });
            return values;
        }
    }
}
