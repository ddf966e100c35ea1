/*
 * Builds the booking selection page in code as a four-row grid: a centre context header, search
 * with filter icon and applied-filter chips, an overlapping middle row (no-results label, loading
 * label, bookings list) and a bottom toolbar. Everything binds by path to the page's binding
 * context, with triggers on IsBusy, WasBusy and IsCollectionEmpty switching the middle row.
 */
using Fenmetor.BribeTec.Client.Converters;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using CollectionView = Fenmetor.BribeTec.Client.Views.CustomControls.CollectionView;
using Toolbar = Fenmetor.BribeTec.Client.Views.CustomControls.Toolbar;
using ToolbarItem = Fenmetor.BribeTec.Client.Views.CustomControls.ToolbarItem;

namespace Fenmetor.BribeTec.Client.Views
{
    public partial class BookingSelectionView : BaseContentPage, IView<BookingSelectionViewModel>, IDisposableExtended
    {
        private BookingSelectionView BookingSelectionRootView;
        private FontIcon FilterButton;
        private Toolbar Toolbar;

        private void InitializeComponent()
        {
            BookingSelectionRootView = this;

            Resources = new ResourceDictionary
            {
                { "InverseBoolConverter", new InverseBoolConverter() },
                { "DateTimeFormatConverter", new DateTimeFormatConverter() },
                { "TimeSpanFormatConverter", new TimeSpanFormatConverter() }
            };

            SetBinding(TitleProperty, "Title");
            BackgroundColor = Color.White;
            SetBinding(BaseContentPage.IsBusyProperty, "IsBusy");

            var rootGrid = new Grid { RowSpacing = 0 };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // centre context
            var contextView = new ContextView { AutomationId = "CentreContext" };
            contextView.SetBinding(ContextView.TitleProperty, "Context.Title");
            contextView.SetBinding(ContextView.AdditionalDescriptionProperty, "Context.CountryDescription");
            contextView.SetBinding(ContextView.CommandProperty, "PickerCommand");
            contextView.SetBinding(ContextView.DescriptionProperty,
                new Binding("Context.LocationNumber", stringFormat: Translate("CenterNumberBinding")));
            contextView.SetBinding(IsVisibleProperty,
                new Binding("Context", converter: GetResource<IValueConverter>("ObjectToBoolConverter"), converterParameter: "True"));
            contextView.Style = GetResource<Style>("CentreContextViewStyle");
            rootGrid.Children.Add(contextView);

            // search and filters
            var searchGrid = new Grid
            {
                Padding = new Thickness(16, 12),
                BackgroundColor = Color.White,
                ColumnSpacing = 16,
                RowSpacing = 12
            };
            Grid.SetRow(searchGrid, 1);
            searchGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            searchGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var searchEntry = new SearchEntry
            {
                Margin = new Thickness(3, 0, 0, 0),
                AutomationId = "EntrySearch",
                BorderColor = GetResource<Color>("Primary"),
                Placeholder = Translate("LblSearch")
            };
            Grid.SetRow(searchEntry, 0);
            Grid.SetColumn(searchEntry, 0);
            searchEntry.SetValue(SearchEntry.DelayProperty, 500);
            searchEntry.SetValue(SearchEntry.MinimumLengthProperty, 4);
            searchEntry.SetBinding(SearchEntry.ReturnCommandProperty, "SearchCommand");
            searchEntry.SetBinding(SearchEntry.SearchCommandProperty, "SearchCommand");
            searchEntry.SetBinding(SearchEntry.TextProperty, "FilterText");
            searchGrid.Children.Add(searchEntry);

            FilterButton = new FontIcon
            {
                Margin = new Thickness(0, 0, 3, 0),
                AutomationId = "FilterButton",
                FontSize = 32,
                TextColor = GetResource<Color>("Primary"),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(FilterButton, 0);
            Grid.SetColumn(FilterButton, 1);
            FilterButton.SetValue(FontIcon.IconProperty, "thl-filter-outline");
            var filterTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            filterTap.SetBinding(TapGestureRecognizer.CommandProperty, "OpenFilterCommand");
            FilterButton.GestureRecognizers.Add(filterTap);
            searchGrid.Children.Add(FilterButton);

            var filtersView = new WrapView
            {
                Padding = new Thickness(3, 0, 16, 0),
                AutomationId = "WrapView",
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(filtersView, 1);
            Grid.SetColumn(filtersView, 0);
            filtersView.SetBinding(WrapView.ItemsSourceProperty, "FiltersApplied");
            var filtersTemplate = new DataTemplate();
            ((IDataTemplate)filtersTemplate).LoadTemplate = new FiltersAppliedTemplate
            {
                parentValues = new object[] { filtersTemplate, filtersView, searchGrid, rootGrid, this },
                root = this
            }.LoadDataTemplate;
            filtersView.SetValue(WrapView.ItemTemplateProperty, filtersTemplate);
            searchGrid.Children.Add(filtersView);

            rootGrid.Children.Add(searchGrid);

            // no results message
            var noResultsLabel = new Label
            {
                AutomationId = "NoResultsInfo",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                IsVisible = false,
                Text = Translate("NoResultsInfo"),
                TextColor = GetResource<Color>("PrimaryDefault"),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(noResultsLabel, 2);
            var noResultsTrigger = new MultiTrigger(typeof(Label));
            noResultsTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsBusy"), Value = "False" });
            noResultsTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("WasBusy"), Value = "True" });
            noResultsTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsCollectionEmpty"), Value = "True" });
            noResultsTrigger.Setters.Add(new Setter { Property = IsVisibleProperty, Value = true });
            noResultsLabel.Triggers.Add(noResultsTrigger);
            rootGrid.Children.Add(noResultsLabel);

            // loading message
            var loadingLabel = new Label
            {
                AutomationId = "LoadingDataMessage",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                IsVisible = false,
                Text = Translate("LoadingDataMessage"),
                TextColor = GetResource<Color>("PrimaryDefault"),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(loadingLabel, 2);
            var loadingTrigger = new MultiTrigger(typeof(Label));
            loadingTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsBusy"), Value = "True" });
            loadingTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsCollectionEmpty"), Value = "True" });
            loadingTrigger.Setters.Add(new Setter { Property = IsVisibleProperty, Value = true });
            loadingLabel.Triggers.Add(loadingTrigger);
            rootGrid.Children.Add(loadingLabel);

            // bookings
            var bookingsScroll = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(bookingsScroll, 2);
            var bookingsView = new CollectionView
            {
                AutomationId = "FilteredBookings",
                BackgroundColor = GetResource<Color>("ViewBackgroundColor")
            };
            bookingsView.SetBinding(IsVisibleProperty,
                new Binding("IsCollectionEmpty", converter: (IValueConverter)Resources["InverseBoolConverter"]));
            bookingsView.ItemTapped += Bookings_ItemTapped;
            bookingsView.SetBinding(CollectionView.ItemsSourceProperty, "FilteredBookings");
            var bookingsTemplate = new DataTemplate();
            ((IDataTemplate)bookingsTemplate).LoadTemplate = new FilteredBookingsTemplate
            {
                parentValues = new object[] { bookingsTemplate, bookingsView, bookingsScroll, rootGrid, this },
                root = this
            }.LoadDataTemplate;
            bookingsView.SetValue(CollectionView.ItemTemplateProperty, bookingsTemplate);
            bookingsScroll.Content = bookingsView;
            rootGrid.Children.Add(bookingsScroll);

            // toolbar
            Toolbar = new Toolbar
            {
                AutomationId = "Toolbar",
                BackgroundColor = GetResource<Color>("CentreCategoryToolbarBackgroundColor"),
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetRow(Toolbar, 3);

            var addItem = new ToolbarItem
            {
                AutomationId = "Add",
                DisabledColor = GetResource<Color>("ToolbarItemDisabledColor"),
                IsVisible = false,
                Text = Translate("Add")
            };
            addItem.SetBinding(ToolbarItem.CommandProperty, "AddCommand");
            addItem.SetValue(ToolbarItem.IconProperty, "th-add");
            addItem.SetDynamicResource(ToolbarItem.ColorProperty, "Primary");
            Toolbar.LeftItems.Add(addItem);

            var continueItem = new ToolbarItem
            {
                AutomationId = "Continue",
                DisabledBackgroundColor = GetResource<Color>("ToolbarItemDisabledColor"),
                Text = Translate("BtnContinue")
            };
            continueItem.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
            continueItem.SetBinding(ToolbarItem.CommandProperty, "ContinueCommand");
            continueItem.SetValue(ToolbarItem.DisabledColorProperty, Color.White);
            continueItem.SetValue(ToolbarItem.IconProperty, "thl-arrow-circle-right");
            continueItem.SetValue(ToolbarItem.ColorProperty, Color.White);
            Toolbar.RightItem = continueItem;

            rootGrid.Children.Add(Toolbar);

            SetValue(ViewContentProperty, rootGrid);
        }

        private static string Translate(string key)
        {
            // ProvideValue gets a null service provider, so the translation relies on Text alone.
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private static T GetResource<T>(string key)
        {
            // A missing key or a value of another type throws rather than yielding a default.
            return (T)Application.Current.Resources[key];
        }
    }
}
