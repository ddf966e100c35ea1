using System.Collections.Generic;
using Fenmetor.BribeTec.Client.Converters;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Util.Extensions;
using Fenmetor.BribeTec.Diagnostics;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace Fenmetor.BribeTec.Client.Views
{
    public partial class BookTimeOffPartialDaysView : BaseContentPage, IView<BookTimeOffPartialDaysViewModel>
    {
		#if DEBUG
		public new ILogContext Logger { get; } = LogContext.Create<BookTimeOffPartialDaysView>();
		#endif

        public IServiceContainer ServiceContainer { get; set; }

        private void InitializeComponent()
        {
            var daysTemplate = new DataTemplate(LoadDaysTemplate);
            var hoursTemplate = new DataTemplate(LoadHoursTemplate);
            var unitTypeTemplateSelector = new UnitTypeTemplateSelector
            {
                Daily = daysTemplate,
                Hourly = hoursTemplate
            };
            var inverseBoolConverter = new InverseBoolConverter();
            var numberToUnitTypeConverter = new NumberToUnitTypeConverter();
            var objectToBoolConverter = new ObjectToBoolConverter();

            Resources = new ResourceDictionary
            {
                { "daysTemplate", daysTemplate },
                { "hoursTemplate", hoursTemplate },
                { "unitTypeTemplateSelector", unitTypeTemplateSelector },
                { "absenceRequestDayOpacityConverter", new AbsenceRequestDayOpacityConverter() },
                { "inverseBoolConverter", inverseBoolConverter },
                { "checkboxColorConverter", new CheckboxColorConverter() },
                { "numberToUnitTypeConverter", numberToUnitTypeConverter },
                { "DateTimeFormatConverter", new DateTimeFormatConverter() },
                { "objectToBoolConverter", objectToBoolConverter },
                { "totalHoursEmptyConverter", new TotalHoursEmptyConverter() }
            };

            BookTimeOffPartialDaysRootView = this;
            SetBinding(TitleProperty, new Binding("Title"));
            AutomationId = "BookTimeOffPartialDaysPage";
            BackgroundColor = StaticResource<Color>("ViewBackgroundColor");
            SetBinding(BaseContentPage.IsBusyProperty, new Binding("IsBusy", BindingMode.TwoWay));
            SetBinding(BaseContentPage.NetworkConnectionEnabledProperty, new Binding("NetworkConnectionEnabled"));

            var rootLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            UnitType = new Label
            {
                AutomationId = "UnitType",
                IsVisible = false
            };
            UnitType.SetBinding(Label.TextProperty, new Binding("UnitType"));
            rootLayout.Children.Add(UnitType);

            var headerGrid = new Grid
            {
                BackgroundColor = Color.White,
                ColumnSpacing = 0,
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.Start
            };
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            var summaryGrid = new Grid
            {
                Padding = new Thickness(16, 8),
                BackgroundColor = Color.White,
                ColumnSpacing = 16,
                RowSpacing = 0
            };
            Grid.SetRow(summaryGrid, 0);
            Grid.SetColumn(summaryGrid, 0);
            Grid.SetColumnSpan(summaryGrid, 2);
            summaryGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(33, GridUnitType.Star) });
            summaryGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(33, GridUnitType.Star) });
            summaryGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(33, GridUnitType.Star) });
            summaryGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            summaryGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });
            summaryGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });

            var headerIcon = new FontIcon
            {
                AutomationId = "HeaderIcon",
                Icon = "thl-calendar-full",
                Style = StaticResource<Style>("HeaderIcon")
            };
            Grid.SetRow(headerIcon, 0);
            Grid.SetRowSpan(headerIcon, 3);
            Grid.SetColumn(headerIcon, 0);
            summaryGrid.Children.Add(headerIcon);

            var daysDescription = new Label
            {
                AutomationId = "HeaderDescription",
                Style = StaticResource<Style>("HeaderDescription"),
                Text = Translate("PageDesc_BookTimeOffDays")
            };
            Grid.SetRow(daysDescription, 0);
            Grid.SetRowSpan(daysDescription, 3);
            Grid.SetColumn(daysDescription, 1);
            daysDescription.SetBinding(IsVisibleProperty, new Binding("IsDays"));
            summaryGrid.Children.Add(daysDescription);

            var hoursDescription = new Label
            {
                AutomationId = "HeaderDescription",
                Style = StaticResource<Style>("HeaderDescription"),
                Text = Translate("PageDesc_BookTimeOffDays_ByHours")
            };
            Grid.SetRow(hoursDescription, 0);
            Grid.SetRowSpan(hoursDescription, 3);
            Grid.SetColumn(hoursDescription, 1);
            hoursDescription.SetBinding(IsVisibleProperty, new Binding("IsDays", converter: inverseBoolConverter));
            summaryGrid.Children.Add(hoursDescription);

            var totalContainer = new StackLayout
            {
                Style = StaticResource<Style>("BookTimeOffSummaryInfoContainer")
            };
            Grid.SetRow(totalContainer, 0);
            Grid.SetColumn(totalContainer, 2);
            totalContainer.SetBinding(IsVisibleProperty, new Binding("AssociatedAbsenceEntitlement", converter: objectToBoolConverter));
            totalContainer.Children.Add(new Label
            {
                AutomationId = "TotalDaysLbl",
                Style = StaticResource<Style>("BookTimeOffSummaryInfoSubText"),
                Text = Translate("LblTotal")
            });
            var totalValue = new Label
            {
                AutomationId = "TotalDaysValue",
                Style = StaticResource<Style>("BookTimeOffSummaryInfoMainText")
            };
            totalValue.SetBinding(Label.TextProperty, new Binding("Total", converter: numberToUnitTypeConverter, converterParameter: UnitType));
            totalContainer.Children.Add(totalValue);
            summaryGrid.Children.Add(totalContainer);

            var bookedContainer = new StackLayout
            {
                Style = StaticResource<Style>("BookTimeOffSummaryInfoContainer")
            };
            Grid.SetRow(bookedContainer, 1);
            Grid.SetColumn(bookedContainer, 2);
            bookedContainer.SetBinding(IsVisibleProperty, new Binding("AssociatedAbsenceEntitlement", converter: objectToBoolConverter));
            bookedContainer.Children.Add(new Label
            {
                AutomationId = "BookedDaysLbl",
                Style = StaticResource<Style>("BookTimeOffSummaryInfoSubText"),
                Text = Translate("LblBooked")
            });
            var bookedValue = new Label
            {
                AutomationId = "BookedDaysValue",
                Style = StaticResource<Style>("BookTimeOffSummaryInfoMainText")
            };
            bookedValue.SetBinding(Label.TextProperty, new Binding("Booked", converter: numberToUnitTypeConverter, converterParameter: UnitType));
            bookedContainer.Children.Add(bookedValue);
            summaryGrid.Children.Add(bookedContainer);

            var remainingContainer = new StackLayout
            {
                Style = StaticResource<Style>("BookTimeOffSummaryInfoContainer")
            };
            Grid.SetRow(remainingContainer, 2);
            Grid.SetColumn(remainingContainer, 2);
            remainingContainer.SetBinding(IsVisibleProperty, new Binding("AssociatedAbsenceEntitlement", converter: objectToBoolConverter));
            remainingContainer.Children.Add(new Label
            {
                AutomationId = "RemainingDaysLbl",
                Style = StaticResource<Style>("BookTimeOffSummaryInfoSubText"),
                Text = Translate("LblRemaining")
            });
            var remainingValue = new Label
            {
                AutomationId = "RemainingDaysValue",
                Style = StaticResource<Style>("BookTimeOffSummaryInfoMainText")
            };
            remainingValue.SetBinding(Label.TextProperty, new Binding("Remaining", converter: numberToUnitTypeConverter, converterParameter: UnitType));
            remainingContainer.Children.Add(remainingValue);
            summaryGrid.Children.Add(remainingContainer);

            headerGrid.Children.Add(summaryGrid);

            var reasonCell = new StackLayout
            {
                BackgroundColor = Color.White,
                Style = StaticResource<Style>("HeaderCell")
            };
            Grid.SetRow(reasonCell, 1);
            Grid.SetColumn(reasonCell, 0);
            reasonCell.Children.Add(new Label
            {
                AutomationId = "SelectedReasonLbl",
                Style = StaticResource<Style>("HeaderCellSubLabel"),
                Text = Translate("LblReason")
            });
            var reasonValue = new Label
            {
                AutomationId = "SelectedReasonValue",
                Style = StaticResource<Style>("HeaderCellMainLabel")
            };
            reasonValue.SetBinding(Label.TextProperty, new Binding("SelectedTimeOffReason.Name"));
            reasonCell.Children.Add(reasonValue);
            headerGrid.Children.Add(reasonCell);

            var requestedCell = new StackLayout
            {
                Style = StaticResource<Style>("HeaderCell")
            };
            Grid.SetRow(requestedCell, 1);
            Grid.SetColumn(requestedCell, 1);
            requestedCell.Children.Add(new Label
            {
                AutomationId = "RequestedDaysLbl",
                Style = StaticResource<Style>("HeaderCellSubLabel"),
                Text = Translate("LblRequested")
            });
            var requestedValue = new Label
            {
                AutomationId = "RequestedDaysValue",
                Style = StaticResource<Style>("HeaderCellMainLabel")
            };
            requestedValue.SetBinding(Label.TextProperty, new Binding("Requested", converter: numberToUnitTypeConverter, converterParameter: UnitType));
            requestedCell.Children.Add(requestedValue);
            headerGrid.Children.Add(requestedCell);

            rootLayout.Children.Add(headerGrid);

            Days = new ListView
            {
                AutomationId = "PartialDaysList",
                ItemTemplate = unitTypeTemplateSelector,
                Style = StaticResource<Style>("List"),
                Header = new StackLayout { Style = StaticResource<Style>("ListHeaderFooter") },
                Footer = new StackLayout { Style = StaticResource<Style>("ListHeaderFooter") }
            };
            Days.SetBinding(ListView.ItemsSourceProperty, new Binding("Days"));
            rootLayout.Children.Add(Days);

            var buttonContainer = new StackLayout
            {
                BackgroundColor = Color.White,
                Style = StaticResource<Style>("BookTimeOffButtonContainer")
            };
            var bookTimeOffButton = new Button
            {
                AutomationId = "BookTimeOffBtn",
                Style = StaticResource<Style>("BookTimeOffButton"),
                Text = Translate("BookTimeOff")
            };
            bookTimeOffButton.SetBinding(Button.CommandProperty, new Binding("BookTimeOffCommand"));
            buttonContainer.Children.Add(bookTimeOffButton);
            rootLayout.Children.Add(buttonContainer);

            SetValue(BaseContentPage.ViewContentProperty, rootLayout);
        }

        private static T StaticResource<T>(string key)
        {
            return (T)Application.Current.Resources[key];
        }

        private static string Translate(string key)
        {
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }
    }
}
