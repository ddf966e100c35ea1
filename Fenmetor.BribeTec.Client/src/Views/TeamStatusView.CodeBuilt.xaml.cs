using System;
using Fenmetor.BribeTec.Client.Converters;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views
{
    public partial class TeamStatusView : BaseContentPage, IView<TeamStatusViewModel>, IDisposableExtended, IDisposable
    {
        /// <summary>
        /// Returns null when BindingContext is unset, and throws InvalidCastException when it holds
        /// another type.
        /// </summary>
        public Fenmetor.BribeTec.Client.Core.ViewModels.TeamStatusViewModel ViewModel
        {
            get { return (Fenmetor.BribeTec.Client.Core.ViewModels.TeamStatusViewModel)BindingContext; }
        }

        /// <summary>
        /// Resources is filled first so that the later GetStaticResource calls find the page-level
        /// keys; the grid only appears once it is set as ViewContentProperty at the end.
        /// </summary>
        private void InitializeComponent()
        {
            var defaultTemplate = new DataTemplate(LoadDefaultTemplate);
            var onVacationTemplate = new DataTemplate(LoadOnVacationTemplate);
            var employeeStatusDataTemplateSelector = new EmployeeStatusDataTemplateSelector
            {
                DefaultTemplate = defaultTemplate,
                OnVacationTemplate = onVacationTemplate
            };
            var inverseBoolConverter = new InverseBoolConverter();

            Resources = new ResourceDictionary
            {
                { "defaultTemplate", defaultTemplate },
                { "onVacationTemplate", onVacationTemplate },
                { "employeeStatusDataTemplateSelector", employeeStatusDataTemplateSelector },
                { "UrlToImageSourceConverter", new UrlToImageSourceConverter() },
                { "EmployeeStatusToColorConverter", new EmployeeStatusToColorConverter() },
                { "EmployeeStatusToTextConverter", new EmployeeStatusToTextConverter() },
                { "DateTimeFormatConverter", new DateTimeFormatConverter() },
                { "ObjectToBoolConverter", new ObjectToBoolConverter() },
                { "InverseBoolConverter", inverseBoolConverter }
            };

            SetBinding(TitleProperty, "Title");
            AutomationId = "TeamStatusPage";
            BackgroundColor = (Color)GetStaticResource("ViewBackgroundColor");
            SetBinding(BaseContentPage.IsBusyProperty, "IsBusy");
            SetBinding(BaseContentPage.NetworkConnectionEnabledProperty, "NetworkConnectionEnabled");

            var searchItem = new ToolbarItem
            {
                Icon = "search.png",
                Text = Translate("LblSearch")
            };
            searchItem.SetBinding(MenuItem.CommandProperty, "SearchCommand");
            ToolbarItems.Add(searchItem);

            var textColor = Color.FromRgb(59, 77, 113);
            bool isMobile = Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android;
            bool isUwp = Device.RuntimePlatform == Device.UWP;

            var layout = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            var header = new Grid
            {
                Padding = new Thickness(16, 4),
                BackgroundColor = Color.White,
                ColumnSpacing = 4,
                RowSpacing = 0
            };
            Grid.SetRow(header, 0);
            header.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            EntrySearch = new Entry
            {
                AutomationId = "SearchField",
                FontFamily = (string)GetStaticResource("CatamaranRegular"),
                FontSize = 16,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Placeholder = Translate("LblSearch"),
                ReturnType = ReturnType.Search,
                TextColor = textColor,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(EntrySearch, 0);
            Grid.SetColumn(EntrySearch, 0);
            EntrySearch.SetBinding(Entry.TextProperty, "Filter");
            header.Children.Add(EntrySearch);

            SortBy = new CustomPicker
            {
                AutomationId = "SortingRulePicker",
                HorizontalOptions = LayoutOptions.Fill,
                ItemDisplayBinding = new Binding("Name"),
                PlaceholderColor = (Color)GetStaticResource("CalendarSubTextColor"),
                TextColor = textColor,
                IsVisible = isUwp,
                Title = isMobile ? "Sort by" : null,
                VerticalOptions = isMobile ? LayoutOptions.Center : isUwp ? LayoutOptions.Fill : default(LayoutOptions)
            };
            Grid.SetRow(SortBy, 0);
            Grid.SetColumn(SortBy, 1);
            SortBy.SetBinding(Picker.ItemsSourceProperty, "SortingRules");
            SortBy.SetBinding(Picker.SelectedItemProperty, "SelectedSortingRule");
            header.Children.Add(SortBy);

            SortByButton = new StackLayout
            {
                Padding = new Thickness(16, 4),
                AutomationId = "SortByButton",
                Spacing = 0,
                IsVisible = isMobile
            };
            Grid.SetRow(SortByButton, 0);
            Grid.SetColumn(SortByButton, 1);
            var sortByTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            sortByTap.Tapped += OnSortByButtonTap;
            SortByButton.GestureRecognizers.Add(sortByTap);

            var sortIcon = new FontIcon
            {
                FontSize = 20,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = textColor,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            sortIcon.SetValue(FontIcon.IconProperty, "thl-sort-amount-asc");
            SortByButton.Children.Add(sortIcon);
            header.Children.Add(SortByButton);

            layout.Children.Add(header);

            var noResultsInfo = new Label
            {
                AutomationId = "NoResultsInfo",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                IsVisible = false,
                Text = Translate("NoResultsInfo"),
                TextColor = (Color)GetStaticResource("PrimaryDefault"),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(noResultsInfo, 1);
            var noResultsTrigger = new MultiTrigger(typeof(Label));
            noResultsTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsBusy"), Value = false });
            noResultsTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("WasBusy"), Value = true });
            noResultsTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("HasTeamMembers"), Value = true });
            noResultsTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
            noResultsInfo.Triggers.Add(noResultsTrigger);
            layout.Children.Add(noResultsInfo);

            var loadingDataMessage = new Label
            {
                AutomationId = "LoadingDataMessage",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                IsVisible = false,
                Text = Translate("LoadingDataMessage"),
                TextColor = (Color)GetStaticResource("PrimaryDefault"),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(loadingDataMessage, 1);
            var loadingTrigger = new MultiTrigger(typeof(Label));
            loadingTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsBusy"), Value = true });
            loadingTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("HasTeamMembers"), Value = true });
            loadingTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
            loadingDataMessage.Triggers.Add(loadingTrigger);
            layout.Children.Add(loadingDataMessage);

            GroupedEmployeeStatusList = new ListView
            {
                AutomationId = "GroupedAndFilteredEmployeeStatuses",
                GroupDisplayBinding = new Binding("Name"),
                IsGroupingEnabled = true,
                IsPullToRefreshEnabled = true
            };
            Grid.SetRow(GroupedEmployeeStatusList, 1);
            GroupedEmployeeStatusList.SetBinding(ListView.IsRefreshingProperty, new Binding("IsBusy", BindingMode.TwoWay));
            GroupedEmployeeStatusList.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasTeamMembers", converter: inverseBoolConverter));
            GroupedEmployeeStatusList.ItemSelected += OnItemSelected;
            GroupedEmployeeStatusList.ItemTemplate = employeeStatusDataTemplateSelector;
            GroupedEmployeeStatusList.SetBinding(ListView.ItemsSourceProperty, "GroupedAndFilteredEmployeeStatuses");
            GroupedEmployeeStatusList.SetBinding(ListView.RefreshCommandProperty, "LoadDataCommand");
            GroupedEmployeeStatusList.Style = (Style)GetStaticResource("List");
            var listTap = new TapGestureRecognizer();
            listTap.Tapped += Handle_Tapped;
            GroupedEmployeeStatusList.GestureRecognizers.Add(listTap);
            GroupedEmployeeStatusList.GroupHeaderTemplate = new DataTemplate(LoadGroupHeaderTemplate);
            layout.Children.Add(GroupedEmployeeStatusList);

            SetValue(BaseContentPage.ViewContentProperty, layout);
        }

        private object GetStaticResource(string key)
        {
            object value;
            // Page-level entries win over application entries that have the same key.
            if (Resources != null && Resources.TryGetValue(key, out value))
            {
                return value;
            }
            return Application.Current.Resources[key];
        }

        private static string Translate(string key)
        {
            // No service provider is passed, so the lookup depends only on the key.
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }
    }
}
