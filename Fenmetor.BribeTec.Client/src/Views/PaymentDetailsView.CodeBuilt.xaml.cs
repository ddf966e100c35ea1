/*
 * Builds the payment details page entirely in code and binds it to a located
 * PaymentDetailsViewModel. A three-row grid shows the centre context, then either a one-column or
 * a two-column booking context, and finally a shared row. In that shared row, view-model flags
 * choose between a loading message, a no-results message and the payment details. Card details
 * appear only when the view model reports a card.
 */
using Fenmetor.BribeTec.Client.Converters;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentDetailsView : BaseContentPage, IView<PaymentDetailsViewModel>, IDisposableExtended, IDisposable
    {
        public PaymentDetailsView()
        {
            InitializeComponent();
            // The bindings built in InitializeComponent resolve against this view model.
            BindingContext = (PaymentDetailsViewModel)DependencyService.Get<IViewModelLocator>().Locate(typeof(PaymentDetailsViewModel));
        }

        private void InitializeComponent()
        {
            var objectToBoolConverter = new ObjectToBoolConverter();
            var dateTimeFormatConverter = new DateTimeFormatConverter();
            var stringNullOrEmptyBoolConverter = new StringNullOrEmptyBoolConverter();
            var stringNotNullOrEmptyBoolConverter = new StringNotNullOrEmptyBoolConverter();

            Resources = new ResourceDictionary
            {
                { "ValueEqualsParameterBooleanConverter", new ValueEqualsParameterBooleanConverter() },
                { "ObjectToBoolConverter", objectToBoolConverter },
                { "DateTimeFormatConverter", dateTimeFormatConverter },
                { "StringNullOrEmptyBoolConverter", stringNullOrEmptyBoolConverter },
                { "StringNotNullOrEmptyBoolConverter", stringNotNullOrEmptyBoolConverter },
            };

            SetBinding(Page.TitleProperty, new Binding("Title"));
            BackgroundColor = Color.White;
            SetBinding(BaseContentPage.IsBusyProperty, new Binding("IsBusy"));

            var mainGrid = new Grid { RowSpacing = 0d };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // Centre context
            var centreContext = new ContextView { AutomationId = "CentreContextTemplate" };
            centreContext.SetBinding(ContextView.TitleProperty, new Binding("Context.Title"));
            centreContext.SetBinding(ContextView.AdditionalDescriptionProperty, new Binding("Context.CountryDescription"));
            centreContext.SetBinding(ContextView.DescriptionProperty, new Binding("Context.LocationNumber", stringFormat: Translate("CenterNumberBinding")));
            centreContext.SetBinding(VisualElement.IsVisibleProperty, new Binding("Context", converter: objectToBoolConverter, converterParameter: "True"));
            centreContext.Style = FindResource<Style>("CentreContextViewStyle");
            mainGrid.Children.Add(centreContext);

            // Booking context, one column
            var bookingContext = new ContextView();
            bookingContext.SetBinding(ContextView.TitleProperty, new Binding("BookingContext.Name"));
            Grid.SetRow(bookingContext, 1);
            bookingContext.SetBinding(ContextView.AdditionalTextProperty, new Binding("BookingContext.FormattedPrice"));
            bookingContext.SetBinding(ContextView.DescriptionProperty, new Binding("BookingContext.Description"));
            bookingContext.SetBinding(ContextView.IconProperty, new Binding("BookingContext.Icon"));
            bookingContext.SetBinding(VisualElement.IsVisibleProperty, new Binding("OneColumnContextVisible"));
            bookingContext.SeparatorColor = FindResource<Color>("CentreContextLineColor");
            bookingContext.Style = FindResource<Style>("CustomerContextDefaultViewStyle");
            mainGrid.Children.Add(bookingContext);

            // Booking context, two columns
            var bookingContextTwoColumns = new ContextTwoColumnView();
            Grid.SetRow(bookingContextTwoColumns, 1);
            bookingContextTwoColumns.SetBinding(ContextTwoColumnView.CompanyNameProperty, new Binding("BookingContext.Name"));
            bookingContextTwoColumns.SetBinding(ContextTwoColumnView.CompanyWebSiteProperty, new Binding("BookingContext.Description"));
            bookingContextTwoColumns.SetBinding(ContextTwoColumnView.ContactEmailProperty, new Binding("BookingContext.ContactEmail"));
            bookingContextTwoColumns.SetBinding(ContextTwoColumnView.ContactNameProperty, new Binding("BookingContext.ContactName"));
            bookingContextTwoColumns.SetBinding(VisualElement.IsVisibleProperty, new Binding("TwoColumnContextVisible"));
            bookingContextTwoColumns.SeparatorColor = FindResource<Color>("CentreContextLineColor");
            mainGrid.Children.Add(bookingContextTwoColumns);

            // No results message
            var noResultsLayout = CreateMessageLayout();
            var noResultsTrigger = new MultiTrigger(typeof(StackLayout));
            noResultsTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsBusy"), Value = "False" });
            noResultsTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("WasBusy"), Value = "True" });
            noResultsTrigger.Conditions.Add(new BindingCondition
            {
                Binding = new Binding("PaymentMethod", converter: stringNullOrEmptyBoolConverter, converterParameter: "False"),
                Value = "True"
            });
            noResultsTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
            noResultsLayout.Triggers.Add(noResultsTrigger);
            noResultsLayout.Children.Add(new Label
            {
                AutomationId = "NoResultsInfo",
                FontSize = 14d,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = Translate("NoResultsInfo"),
                TextColor = FindResource<Color>("PrimaryDefault")
            });
            mainGrid.Children.Add(noResultsLayout);

            // Loading message
            var loadingLayout = CreateMessageLayout();
            var loadingTrigger = new MultiTrigger(typeof(StackLayout));
            loadingTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsBusy"), Value = "True" });
            loadingTrigger.Conditions.Add(new BindingCondition
            {
                Binding = new Binding("PaymentMethod", converter: stringNullOrEmptyBoolConverter, converterParameter: "False"),
                Value = "True"
            });
            loadingTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
            loadingLayout.Triggers.Add(loadingTrigger);
            loadingLayout.Children.Add(new Label
            {
                AutomationId = "LoadingDataMessage",
                FontSize = 14d,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = Translate("LoadingDataMessage"),
                TextColor = FindResource<Color>("PrimaryDefault")
            });
            mainGrid.Children.Add(loadingLayout);

            // Payment details
            var paymentGrid = new Grid
            {
                Padding = new Thickness(16d, 12d),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0d,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(paymentGrid, 2);
            paymentGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("PaymentMethod", converter: stringNotNullOrEmptyBoolConverter));
            paymentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            paymentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            paymentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            paymentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var paymentMethodCaption = CreateDetailLabel(0, 0, "LblPaymentMethod", "CatamaranSemiBold");
            paymentMethodCaption.Text = Translate("LblPaymentMethod");
            paymentGrid.Children.Add(paymentMethodCaption);

            var paymentMethodValue = CreateDetailLabel(0, 1, "PaymentMethod", "CatamaranSemiBold");
            paymentMethodValue.SetBinding(Label.TextProperty, new Binding("PaymentMethod"));
            paymentGrid.Children.Add(paymentMethodValue);

            var cardGrid = new Grid { RowSpacing = 0d };
            Grid.SetRow(cardGrid, 1);
            Grid.SetColumnSpan(cardGrid, 2);
            cardGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPaymentCardVisible"));
            cardGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            cardGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            cardGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            cardGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            cardGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            cardGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var cardNumberCaption = CreateDetailLabel(0, 0, "LblCardNumber", "CatamaranMedium");
            cardNumberCaption.Text = Translate("LblCardNumber");
            cardGrid.Children.Add(cardNumberCaption);

            var cardNumberValue = CreateDetailLabel(0, 1, null, "CatamaranMedium");
            cardNumberValue.SetBinding(Label.TextProperty, new Binding("PaymentData.LastFourDigits", stringFormat: "**** **** **** {0}"));
            cardGrid.Children.Add(cardNumberValue);

            var cardTypeCaption = CreateDetailLabel(1, 0, "LblCardType", "CatamaranMedium");
            cardTypeCaption.Text = Translate("LblCardType");
            cardGrid.Children.Add(cardTypeCaption);

            var cardTypeValue = CreateDetailLabel(1, 1, null, "CatamaranMedium");
            cardTypeValue.SetBinding(Label.TextProperty, new Binding("PaymentData.CardType"));
            cardGrid.Children.Add(cardTypeValue);

            var expireCaption = CreateDetailLabel(2, 0, "LblExpire", "CatamaranMedium");
            expireCaption.Text = Translate("LblExpire");
            cardGrid.Children.Add(expireCaption);

            var validToValue = CreateDetailLabel(2, 1, "ValidTo", "CatamaranMedium");
            validToValue.SetBinding(Label.TextProperty, new Binding(
                "PaymentData.ValidTo",
                BindingMode.OneWay,
                dateTimeFormatConverter,
                DateTimeFormats.MonthAndYear));
            cardGrid.Children.Add(validToValue);

            var nameOnCardCaption = CreateDetailLabel(3, 0, "LblNameOnCard", "CatamaranMedium");
            nameOnCardCaption.Text = Translate("LblNameOnCard");
            cardGrid.Children.Add(nameOnCardCaption);

            var nameOnCardValue = CreateDetailLabel(3, 1, "NameOnCard", "CatamaranMedium");
            nameOnCardValue.SetBinding(Label.TextProperty, new Binding("PaymentData.NameOnCard"));
            cardGrid.Children.Add(nameOnCardValue);

            paymentGrid.Children.Add(cardGrid);
            mainGrid.Children.Add(paymentGrid);

            SetValue(BaseContentPage.ViewContentProperty, mainGrid);
        }

        /// <summary>
        /// Message layouts start hidden. A MultiTrigger shows one only while all its conditions
        /// hold, and they share row 2 with the payment grid.
        /// </summary>
        private static StackLayout CreateMessageLayout()
        {
            var layout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                IsVisible = false,
                Orientation = StackOrientation.Vertical,
                Spacing = 0d,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(layout, 2);
            return layout;
        }

        /// <summary>
        /// A null automationId leaves the label's default untouched.
        /// </summary>
        private static Label CreateDetailLabel(int row, int column, string automationId, string fontKey)
        {
            var label = new Label();
            Grid.SetRow(label, row);
            Grid.SetColumn(label, column);
            if (automationId != null)
            {
                label.AutomationId = automationId;
            }
            label.FontFamily = FindResource<string>(fontKey);
            label.HorizontalOptions = LayoutOptions.Start;
            label.TextColor = FindResource<Color>("MainTextColor");
            return label;
        }

        private static string Translate(string key)
        {
            // ProvideValue is called without a service provider.
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private static T FindResource<T>(string key)
        {
            // The cast throws if the stored resource is not a T.
            return (T)Application.Current.Resources[key];
        }
    }
}
