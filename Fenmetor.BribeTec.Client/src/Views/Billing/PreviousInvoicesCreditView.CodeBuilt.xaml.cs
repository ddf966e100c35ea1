using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using Fenmetor.BribeTec.Client.Converters;
using Fenmetor.BribeTec.Client.Core.ViewModels.Billing;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Client.Views.CustomControls.Counter;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Billing
{
    public partial class PreviousInvoicesCreditView : BaseContentPage,
        IView<PreviousInvoicesCreditViewModel>, IDisposableExtended, IDisposable
    {

        [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent()
        {
            var formattingToDecimalPlacesConverter = new FormattingToDecimalPlacesConverter();
            var quantityMargin = PlatformThickness(new Thickness(0, 0, 0, 20), new Thickness(3, 0, 3, 12), new Thickness(0, 0, 0, 20));
            var totalMargin = PlatformThickness(new Thickness(0, 0, 0, 20), new Thickness(3, 0, 5, -4), new Thickness(0, 0, 0, 20));
            var notesMargin = PlatformThickness(new Thickness(3, 0, 3, 0), new Thickness(3, 0, 4, 0), new Thickness(3, 0, 3, 0));

            Resources = new ResourceDictionary
            {
                { "FormattingToDecimalPlacesConverter", formattingToDecimalPlacesConverter },
                { "QuantityMargin", quantityMargin },
                { "TotalMargin", totalMargin },
                { "NotesMargin", notesMargin }
            };

            SetBinding(Page.TitleProperty, new Binding("Title"));
            AutomationId = "PreviousInvoicesRootView";
            SetBinding(BaseContentPage.IsBusyProperty, new Binding("IsBusy", BindingMode.TwoWay));

            var rootGrid = new Grid
            {
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = new GridLength(60) }
                }
            };

            // Customer context
            var twoColumnContext = new ContextTwoColumnView
            {
                AutomationId = "TwoColumnContext"
            };
            Grid.SetRow(twoColumnContext, 0);
            twoColumnContext.SetBinding(ContextTwoColumnView.CompanyNameProperty, new Binding("Context.SelectedAccount.Name"));
            twoColumnContext.SetBinding(ContextTwoColumnView.CompanyWebSiteProperty, new Binding("Context.SelectedAccount.Description"));
            twoColumnContext.SetBinding(ContextTwoColumnView.ContactEmailProperty, new Binding("Context.AssociatedContact.Email"));
            twoColumnContext.SetBinding(ContextTwoColumnView.ContactNameProperty, new Binding("Context.AssociatedContact.FullName"));
            twoColumnContext.SeparatorColor = StaticResource<Color>("CustomerContextLineColor");
            rootGrid.Children.Add(twoColumnContext);

            // Invoice line header
            var headerLayout = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                BackgroundColor = StaticResource<Color>("Primary"),
                HeightRequest = 65,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetRow(headerLayout, 1);

            var separatorLine = new BoxView
            {
                BackgroundColor = StaticResource<Color>("CustomerContextLineColor"),
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start
            };
            headerLayout.Children.Add(separatorLine);

            var contextContainer = new StackLayout
            {
                Style = StaticResource<Style>("ContextContainer")
            };

            var contextGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = StaticResource<Style>("ContextInnerContainer"),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            var categoryNameLabel = new Label
            {
                AutomationId = "CategoryName",
                Style = StaticResource<Style>("ContextDescriptionLabel")
            };
            Grid.SetRow(categoryNameLabel, 0);
            Grid.SetColumn(categoryNameLabel, 0);
            categoryNameLabel.SetBinding(Label.TextProperty, new Binding("CategoryName"));
            contextGrid.Children.Add(categoryNameLabel);

            var serviceNameLabel = new Label
            {
                AutomationId = "ServiceName",
                Style = StaticResource<Style>("ContextDescriptionLabel")
            };
            Grid.SetRow(serviceNameLabel, 1);
            Grid.SetColumn(serviceNameLabel, 0);
            serviceNameLabel.SetBinding(Label.TextProperty, new Binding("ServiceName"));
            contextGrid.Children.Add(serviceNameLabel);

            var dateDescriptionLabel = new Label
            {
                AutomationId = "DateDescription",
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                Style = StaticResource<Style>("ContextDescriptionLabel")
            };
            Grid.SetRow(dateDescriptionLabel, 0);
            Grid.SetColumn(dateDescriptionLabel, 1);
            dateDescriptionLabel.SetBinding(Label.TextProperty, new Binding("CreditRequest.DateDescription") { TargetNullValue = "" });
            contextGrid.Children.Add(dateDescriptionLabel);

            var summedTotalLabel = new Label
            {
                AutomationId = "SummedTotal",
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                Style = StaticResource<Style>("ContextDescriptionLabel")
            };
            Grid.SetRow(summedTotalLabel, 1);
            Grid.SetColumn(summedTotalLabel, 1);
            summedTotalLabel.SetBinding(Label.TextProperty, new Binding("SummedTotal.Value"));
            contextGrid.Children.Add(summedTotalLabel);

            contextContainer.Children.Add(contextGrid);
            headerLayout.Children.Add(contextContainer);
            rootGrid.Children.Add(headerLayout);

            // Credit form
            var formScrollView = new ScrollView();
            Grid.SetRow(formScrollView, 2);

            var formLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = PlatformThickness(new Thickness(20, 30, 20, 0), new Thickness(12, 10, 12, 0), new Thickness(20, 30, 20, 0))
            };

            var amountsGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            var remainingAmountLabel = new Label
            {
                Margin = new Thickness(3, 0, 0, 0),
                AutomationId = "RemainingAmount",
                FontFamily = StaticResource<string>("CatamaranRegular"),
                FontSize = 13,
                Text = Translate("LblRemainingAmount")
            };
            Grid.SetRow(remainingAmountLabel, 0);
            Grid.SetColumn(remainingAmountLabel, 0);
            amountsGrid.Children.Add(remainingAmountLabel);

            var remainingAmountToCreditLabel = new Label
            {
                Margin = totalMargin,
                AutomationId = "RemainingAmountToCredit",
                FontFamily = StaticResource<string>("CatamaranRegular"),
                FontSize = 13,
                HorizontalTextAlignment = TextAlignment.End
            };
            Grid.SetRow(remainingAmountToCreditLabel, 0);
            Grid.SetColumn(remainingAmountToCreditLabel, 1);
            remainingAmountToCreditLabel.SetBinding(Label.TextProperty, new Binding("RemainingAmountToCredit.Value"));
            amountsGrid.Children.Add(remainingAmountToCreditLabel);

            var maximumQuantityLabel = new Label
            {
                Margin = new Thickness(3, 0, 0, 0),
                AutomationId = "MaximumQuantity",
                FontFamily = StaticResource<string>("CatamaranRegular"),
                FontSize = 13,
                Text = Translate("LblMaximumQuantity")
            };
            Grid.SetRow(maximumQuantityLabel, 1);
            Grid.SetColumn(maximumQuantityLabel, 0);
            amountsGrid.Children.Add(maximumQuantityLabel);

            var maximumQuantityToCreditLabel = new Label
            {
                Margin = totalMargin,
                AutomationId = "MaximumQuantityToCredit",
                FontFamily = StaticResource<string>("CatamaranRegular"),
                FontSize = 13,
                HorizontalTextAlignment = TextAlignment.End
            };
            Grid.SetRow(maximumQuantityToCreditLabel, 1);
            Grid.SetColumn(maximumQuantityToCreditLabel, 1);
            maximumQuantityToCreditLabel.SetBinding(Label.TextProperty, new Binding("MaximumQuantityToCredit.Value"));
            amountsGrid.Children.Add(maximumQuantityToCreditLabel);

            formLayout.Children.Add(amountsGrid);

            var creditReasonsPicker = new ValidatablePicker
            {
                AutomationId = "CreditReasonsPicker"
            };
            creditReasonsPicker.SetValue(ValidatablePicker.FontSizeProperty, 13d);
            creditReasonsPicker.ItemDisplay = new Binding("CreditReasonName");
            creditReasonsPicker.SetBinding(ValidatablePicker.ItemsSourceProperty, new Binding("CreditReasons"));
            creditReasonsPicker.Placeholder = Translate("LblSelectReason");
            creditReasonsPicker.PlaceholderColor = StaticResource<Color>("MainTextColor");
            creditReasonsPicker.SetBinding(ValidatablePicker.SelectedItemProperty, new Binding("SelectedCreditReason"));
            creditReasonsPicker.Style = StaticResource<Style>("ValidatablePickerStyle");
            creditReasonsPicker.TextColor = StaticResource<Color>("MainTextColor");
            formLayout.Children.Add(creditReasonsPicker);

            var quantityCounter = new ValidatableDoubleCounter
            {
                Margin = quantityMargin,
                AutomationId = "QuantityCounter"
            };
            quantityCounter.SetDynamicResource(ValidatableBaseCounter<double>.ButtonBackgroundColorProperty, "Primary");
            quantityCounter.SetBinding(ValidatableBaseCounter<double>.ErrorsProperty, new Binding("Quantity.Errors"));
            quantityCounter.SetBinding(ValidatableBaseCounter.IsEditableByKeyboardProperty, new Binding("Quantity.IsEditable"));
            quantityCounter.SetBinding(VisualElement.IsEnabledProperty, new Binding("Quantity.IsEditable"));
            quantityCounter.SetBinding(VisualElement.IsVisibleProperty, new Binding("Quantity.IsVisible"));
            quantityCounter.SetValue(ValidatableBaseCounter<double>.MinValueProperty, "0");
            quantityCounter.Placeholder = Translate("LblQuantity");
            quantityCounter.SetBinding(ValidatableBaseCounter<double>.ValueProperty, new Binding("Quantity.Value", BindingMode.TwoWay));
            formLayout.Children.Add(quantityCounter);

            var totalPriceGrid = new Grid();

            var totalPriceEntry = new CurrencyFloatingLabelEntry
            {
                Margin = totalMargin,
                Padding = new Thickness(3),
                AutomationId = "TotalPriceEntry",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            totalPriceEntry.SetBinding(CurrencyFloatingLabelEntry.CurrencySymbolProperty, new Binding("SelectedCentreLocation.Currency.Symbol"));
            totalPriceEntry.SetBinding(CurrencyFloatingLabelEntry.DecimalPlacesLimitProperty, new Binding("TotalPrice.Formatting", converter: formattingToDecimalPlacesConverter));
            totalPriceEntry.SetBinding(CurrencyFloatingLabelEntry.ErrorsProperty, new Binding("TotalPrice.Errors"));
            totalPriceEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("TotalPrice.IsEditable"));
            totalPriceEntry.SetBinding(CurrencyFloatingLabelEntry.IsValidProperty, new Binding("TotalPrice.IsValid"));
            totalPriceEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("TotalPrice.IsVisible"));
            totalPriceEntry.Placeholder = Translate("LblTotalPrice");
            totalPriceEntry.SetBinding(CurrencyFloatingLabelEntry.ValueProperty, new Binding("TotalPrice.Value", BindingMode.TwoWay));
            totalPriceGrid.Children.Add(totalPriceEntry);

            var totalPriceIndicator = new ActivityIndicator
            {
                Margin = new Thickness(0, 12, 10, 5),
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                WidthRequest = 22,
                Color = Color.FromHex("#99B5CC")
            };
            Grid.SetRow(totalPriceIndicator, 0);
            totalPriceIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("TotalPriceIsChanging"));
            totalPriceGrid.Children.Add(totalPriceIndicator);

            formLayout.Children.Add(totalPriceGrid);

            var notesEntry = new FloatingLabelEntry
            {
                Margin = notesMargin,
                AutomationId = "NotesEntry",
                FontFamily = StaticResource<string>("CatamaranRegular"),
                FontSize = 16
            };
            notesEntry.SetDynamicResource(FloatingLabelEntry.AccentColorProperty, "Primary");
            notesEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("Notes.IsEditable"));
            notesEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("Notes.IsVisible"));
            notesEntry.SetBinding(InputView.MaxLengthProperty, new Binding("Notes.MaxLength"));
            notesEntry.Placeholder = Translate("LblNotes");
            notesEntry.SetDynamicResource(Entry.PlaceholderColorProperty, "MainTextColor");
            notesEntry.SetBinding(Entry.TextProperty, new Binding("Notes.Value"));
            notesEntry.TextColor = StaticResource<Color>("MainTextColor");
            formLayout.Children.Add(notesEntry);

            formScrollView.Content = formLayout;
            rootGrid.Children.Add(formScrollView);

            // Toolbar
            var toolbar = new CustomControls.Toolbar
            {
                AutomationId = "Toolbar",
                BackgroundColor = StaticResource<Color>("ToolbarBackgroundColor"),
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetRow(toolbar, 3);

            var continueItem = new CustomControls.ToolbarItem
            {
                AutomationId = "ContinueButton"
            };
            continueItem.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
            continueItem.SetBinding(CustomControls.ToolbarItem.CommandProperty, new Binding("ContinueCommand"));
            continueItem.DisabledBackgroundColor = StaticResource<Color>("ToolbarItemDisabledColor");
            continueItem.SetValue(CustomControls.ToolbarItem.DisabledColorProperty, Color.White);
            continueItem.SetValue(CustomControls.ToolbarItem.IconProperty, "thl-arrow-circle-right");
            continueItem.Text = Translate("BtnContinue");
            continueItem.SetValue(CustomControls.ToolbarItem.ColorProperty, Color.White);
            toolbar.RightItem = continueItem;
            rootGrid.Children.Add(toolbar);

            PreviousInvoicesRootView = this;
            ContinueToolbar = toolbar;

            SetValue(BaseContentPage.ViewContentProperty, rootGrid);
        }

        private static OnPlatform<Thickness> PlatformThickness(Thickness iOS, Thickness android, Thickness uwp)
        {
            var thickness = new OnPlatform<Thickness>();
            thickness.Platforms.Add(new On { Platform = new List<string> { Device.iOS }, Value = iOS });
            thickness.Platforms.Add(new On { Platform = new List<string> { Device.Android }, Value = android });
            thickness.Platforms.Add(new On { Platform = new List<string> { Device.UWP }, Value = uwp });
            return thickness;
        }

        private static T StaticResource<T>(string key)
        {
            var value = Application.Current.Resources[key];
            if (value is OnPlatform<T> platformValue)
            {
                return platformValue;
            }
            return (T)value;
        }

        private static string Translate(string key)
        {
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }
    }
}
