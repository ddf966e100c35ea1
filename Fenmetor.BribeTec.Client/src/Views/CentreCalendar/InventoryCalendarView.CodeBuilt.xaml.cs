/*
 * Builds the inventory calendar page in code instead of XAML, as a five-row grid holding the
 * centre header, a search entry with applied-filter chips, period navigation, the calendar and a
 * bottom toolbar. Nearly every control binds to its command or data by a property path string, so
 * the binding context must expose those names. The date-range tap and the closing handler instead
 * reach the view model directly through BindingContext.
 */
using System;
using System.ComponentModel;
using Plugin.LatestVersion;
using Fenmetor.BribeTec.Client.Views.Pages;

using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Common;
using Rg.Plugins.Popup.Services;
using Fenmetor.BribeTec.Client.Views.Popups;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Client.Views.CustomControls.Calendar;
using Fenmetor.BribeTec.Client.Core.Exceptions;
using ToolbarItem = Fenmetor.BribeTec.Client.Views.CustomControls.ToolbarItem;
namespace Fenmetor.BribeTec.Client.Views.CentreCalendar
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InventoryCalendarView : BaseContentPage, IView<InventoryCalendarViewModel>
    {
        private InventoryCalendarView InventoryCalendarRootView;
        private SearchEntry SearchEntry;
        private FontIcon FilterButton;
        private Toolbar Toolbar;

        public InventoryCalendarView()
        {
            InitializeComponent();

            
        }

        private void InitializeComponent()
        {
            InventoryCalendarRootView = this;

            SetBinding(TitleProperty, new Binding("Title"));
            AutomationId = "InventoryCalendarPage";
            BackgroundColor = Color.White;
            SetBinding(IsBusyProperty, new Binding("IsBusy", BindingMode.OneWay));

            var mainGrid = new Grid
            {
                BackgroundColor = Color.White,
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            // Centre context header
            var contextView = new ContextView
            {
                AutomationId = "ContextMenuItem",
                Style = (Style)Application.Current.Resources["CentreContextViewStyle"]
            };
            contextView.SetBinding(ContextView.TitleProperty, new Binding("Context.Title"));
            contextView.SetBinding(ContextView.AdditionalDescriptionProperty, new Binding("Context.CountryDescription"));
            contextView.SetBinding(ContextView.CommandProperty, new Binding("PickerCommand"));
            contextView.SetBinding(ContextView.DescriptionProperty, new Binding("Context.LocationNumber", stringFormat: Translate("CenterNumberBinding")));
            contextView.SetBinding(VisualElement.IsVisibleProperty, new Binding("Context",
                converter: (IValueConverter)Application.Current.Resources["ObjectToBoolConverter"],
                converterParameter: "True"));
            mainGrid.Children.Add(contextView);

            // Search and filters
            var searchGrid = new Grid
            {
                BackgroundColor = Color.White,
                RowSpacing = 12,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            Grid.SetRow(searchGrid, 1);

            var searchRow = new StackLayout
            {
                Padding = new Thickness(16, 12, 16, 0),
                Orientation = StackOrientation.Horizontal,
                Spacing = 16
            };

            var searchContainer = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand };
            Grid.SetRow(searchContainer, 0);
            Grid.SetColumn(searchContainer, 0);

            var searchEntry = new SearchEntry
            {
                Margin = new Thickness(3, 0, 0, 0),
                AutomationId = "EntrySearch",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Placeholder = Translate("LblSearch")
            };
            ((IDynamicResourceHandler)searchEntry).SetDynamicResource(SearchEntry.BorderColorProperty, "Primary");
            searchEntry.SetValue(SearchEntry.DelayProperty, 200);
            searchEntry.SetValue(SearchEntry.MinimumLengthProperty, 1);
            searchEntry.SetBinding(SearchEntry.ReturnCommandProperty, new Binding("FilterInventoriesCommand"));
            searchEntry.SetBinding(SearchEntry.SearchCommandProperty, new Binding("FilterInventoriesCommand"));
            searchEntry.SetBinding(SearchEntry.TextProperty, new Binding("Filter"));
            SearchEntry = searchEntry;
            searchContainer.Children.Add(searchEntry);
            searchRow.Children.Add(searchContainer);

            var filterContainer = new StackLayout();
            Grid.SetRow(filterContainer, 0);
            Grid.SetColumn(filterContainer, 1);

            var filterButton = new FontIcon
            {
                Margin = new Thickness(3, 0, 0, 0),
                AutomationId = "FilterButton",
                FontSize = 32,
                VerticalOptions = LayoutOptions.Center
            };
            filterButton.SetValue(FontIcon.IconProperty, "thl-filter-outline");
            ((IDynamicResourceHandler)filterButton).SetDynamicResource(Label.TextColorProperty, "Primary");
            var filterTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            filterTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("OpenCalendarFiltersCommand"));
            filterButton.GestureRecognizers.Add(filterTap);
            FilterButton = filterButton;
            filterContainer.Children.Add(filterButton);
            searchRow.Children.Add(filterContainer);
            searchGrid.Children.Add(searchRow);

            var appliedFilters = new WrapView
            {
                Padding = new Thickness(16, 0, 16, 5),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(appliedFilters, 1);
            Grid.SetColumn(appliedFilters, 0);
            appliedFilters.SetBinding(WrapView.ItemsSourceProperty, new Binding("FiltersApplied"));
            appliedFilters.SetValue(WrapView.ItemTemplateProperty, new DataTemplate(LoadFilterItemTemplate));
            searchGrid.Children.Add(appliedFilters);
            mainGrid.Children.Add(searchGrid);

            // Period navigation
            var periodGrid = new Grid
            {
                BackgroundColor = Color.White,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            Grid.SetRow(periodGrid, 2);

            var previousPeriod = new FontIcon { AutomationId = "ChangePeriod", FontSize = 32 };
            Grid.SetColumn(previousPeriod, 0);
            previousPeriod.SetValue(FontIcon.IconProperty, "thl-carret-left");
            var previousTap = new TapGestureRecognizer { CommandParameter = "-1" };
            previousTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ChangePeriodCommand"));
            previousPeriod.GestureRecognizers.Add(previousTap);
            periodGrid.Children.Add(previousPeriod);

            var dateRange = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(dateRange, 1);

            var dateRangeLabel = new Label
            {
                AutomationId = "DateRangeDescription",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            dateRangeLabel.SetBinding(Label.TextProperty, new Binding("DateRangeDescription"));
            var dateRangeTap = new TapGestureRecognizer();
            dateRangeTap.Tapped += SelectedDateTapped;
            dateRangeLabel.GestureRecognizers.Add(dateRangeTap);
            dateRange.Children.Add(dateRangeLabel);

            var calendarIcon = new FontIcon
            {
                FontSize = 16,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = Device.RuntimePlatform == Device.Android ? new Thickness(0, 3, 0, 0) : new Thickness(0)
            };
            calendarIcon.SetValue(FontIcon.IconProperty, "thl-calendar-full");
            dateRange.Children.Add(calendarIcon);
            periodGrid.Children.Add(dateRange);

            var nextPeriod = new FontIcon { AutomationId = "ChangePeriodCommand", FontSize = 32 };
            Grid.SetColumn(nextPeriod, 2);
            nextPeriod.SetValue(FontIcon.IconProperty, "thl-carret-right");
            var nextTap = new TapGestureRecognizer { CommandParameter = "1" };
            nextTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ChangePeriodCommand"));
            nextPeriod.GestureRecognizers.Add(nextTap);
            periodGrid.Children.Add(nextPeriod);
            mainGrid.Children.Add(periodGrid);

            // Calendar
            var calendar = new CalendarInventoryView { Margin = new Thickness(9, 4, 8, 9) };
            Grid.SetRow(calendar, 3);
            calendar.SetBinding(CalendarInventoryView.CalendarViewTypeProperty, new Binding("ViewTypeSelected"));
            calendar.SetBinding(CalendarViewBase.ColumnsProperty, new Binding("Columns"));
            calendar.SetBinding(CalendarViewBase.CommandProperty, new Binding("SelectBookingCommand"));
            calendar.SetBinding(CalendarViewBase.ItemsSourceProperty, new Binding("InventoriesToShow"));
            mainGrid.Children.Add(calendar);

            // Toolbar
            var toolbar = new Toolbar
            {
                AutomationId = "Toolbar",
                BackgroundColor = (Color)Application.Current.Resources["CustomerCategoryToolbarBackgroundColor"],
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetRow(toolbar, 4);

            var addBooking = CreateToolbarItem("AddBooking", "AddBookingCommand", "th-add", "Add");
            addBooking.IsVisible = false;
            toolbar.LeftItems.Add(addBooking);
            toolbar.LeftItems.Add(CreateToolbarItem("NavigateToBookingDetails", "NavigateToBookingDetailsCommand", "thl-show-detail", "Details"));
            toolbar.LeftItems.Add(CreateToolbarItem("GoToToday", "GoToTodayCommand", "thl-check-calendar", "Today"));
            toolbar.LeftItems.Add(CreateToolbarItem("OpenCalendarGuide", "OpenCalendarGuideCommand", "thl-question-circle", "Guide"));
            Toolbar = toolbar;
            mainGrid.Children.Add(toolbar);

            SetValue(ViewContentProperty, mainGrid);
        }

        /// <summary>
        /// Creates a toolbar item whose command is bound by path and whose colour follows the
        /// Primary dynamic resource, so it updates if that resource changes.
        /// </summary>
        private static ToolbarItem CreateToolbarItem(string automationId, string commandPath, string icon, string textKey)
        {
            var item = new ToolbarItem
            {
                AutomationId = automationId,
                DisabledColor = (Color)Application.Current.Resources["ToolbarItemDisabledColor"],
                Text = Translate(textKey)
            };
            item.SetBinding(ToolbarItem.CommandProperty, new Binding(commandPath));
            item.SetValue(ToolbarItem.IconProperty, icon);
            ((IDynamicResourceHandler)item).SetDynamicResource(ToolbarItem.ColorProperty, "Primary");
            return item;
        }

        private static string Translate(string key)
        {
            // Gets the localized text at once by calling the markup extension's ProvideValue
            // directly with no service provider.
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        public void SelectedDateTapped(object sender, EventArgs e)
        {
            if (this.BindingContext is InventoryCalendarViewModel viewModel)
            {
                // The returned value is discarded, so the tap handler does not wait for the range
                // selection.
                _ = viewModel.SelectDayRangeCommand.Execute(null);
            }
        }

        void ViewModel_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling stops the default close; the page is instead closed through the master
            // page after the view model's disappearing command starts.
            e.Cancel = true;
            if (this.BindingContext is BaseViewModel viewModel)
            {
                _ = viewModel.DisappearingCommand.Execute(null);
            }
            _ = ((Application.Current as App).MasterPage as MasterPage).ClosePage();
        }

    }
}
