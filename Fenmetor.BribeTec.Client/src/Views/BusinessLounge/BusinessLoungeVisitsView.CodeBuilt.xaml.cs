/*
 * Builds a page entirely in code: a context header, a search box, a list of lounge visits, loading
 * and no-results messages, and a toolbar. Each element is bound by property name to the page's
 * view model. Tapped list items are passed to the view model's SelectCommand.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Fenmetor.BribeTec.Client.Converters;
using Fenmetor.BribeTec.Client.Core.Enums;
using Fenmetor.BribeTec.Client.Core.Util;
using Fenmetor.BribeTec.Client.Core.ViewModels.BusinessLounge;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Diagnostics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CollectionView = Fenmetor.BribeTec.Client.Views.CustomControls.CollectionView;
using Toolbar = Fenmetor.BribeTec.Client.Views.CustomControls.Toolbar;
using ToolbarItem = Fenmetor.BribeTec.Client.Views.CustomControls.ToolbarItem;

namespace Fenmetor.BribeTec.Client.Views.BusinessLounge
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [SuppressMessage(Category.SonarQube.CodeSmell, "S110:Inheritance tree of classes should not be too deep", Justification = "BaseContentPage can't be simplified because it used on many cases")]
    public partial class BusinessLoungeVisitsView : BaseContentPage, IView<BusinessLoungeVisitsViewModel>
    {
        public BusinessLoungeVisitsView()
            => InitializeComponent();

        /// <summary>
        /// Row 2 is shared by the loading label, the no-results label and the list. Their triggers
        /// and bindings decide which one shows: loading while busy with an empty collection, no
        /// results after a finished load that left it empty, and the list otherwise.
        /// </summary>
        private void InitializeComponent()
        {
            var inverseBoolConverter = new InverseBoolConverter();
            Resources = new ResourceDictionary
            {
                { "InverseBoolConverter", inverseBoolConverter },
                { "DateTimeFormatConverter", new DateTimeFormatConverter() },
                { "TimeSpanFormatConverter", new TimeSpanFormatConverter() }
            };

            SetBinding(TitleProperty, "Title");
            AutomationId = "BusinessLoungeVisitsRootView";
            BackgroundColor = Color.White;
            SetBinding(BaseContentPage.IsBusyProperty, "IsBusy");

            var contextView = new ContextView
            {
                AutomationId = "CentreContext",
                Style = FindResource<Style>("CentreContextViewStyle")
            };
            contextView.SetBinding(ContextView.TitleProperty, "Context.Title");
            contextView.SetBinding(ContextView.AdditionalDescriptionProperty, "Context.CountryDescription");
            contextView.SetBinding(ContextView.CommandProperty, "PickerCommand");
            contextView.SetBinding(ContextView.DescriptionProperty,
                new Binding("Context.LocationNumber", stringFormat: Translate("CenterNumberBinding")));
            contextView.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("Context", converter: FindResource<IValueConverter>("ObjectToBoolConverter"), converterParameter: "True"));

            var searchEntry = new SearchEntry
            {
                Margin = new Thickness(3, 0, 0, 0),
                AutomationId = "EntrySearch",
                BorderColor = FindResource<Color>("Primary"),
                Placeholder = Translate("LblSearch")
            };
            Grid.SetColumn(searchEntry, 0);
            searchEntry.SetValue(SearchEntry.DelayProperty, 500);
            searchEntry.SetValue(SearchEntry.MinimumLengthProperty, 4);
            searchEntry.SetBinding(SearchEntry.ReturnCommandProperty, "SearchBusinessLoungeVisitsCommand");
            searchEntry.SetBinding(SearchEntry.SearchCommandProperty, "SearchBusinessLoungeVisitsCommand");
            searchEntry.SetBinding(SearchEntry.TextProperty, "Filter");

            var searchGrid = new Grid
            {
                Padding = new Thickness(16, 12),
                BackgroundColor = Color.White,
                ColumnSpacing = 16,
                RowSpacing = 12,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                Children = { searchEntry }
            };
            Grid.SetRow(searchGrid, 1);

            var noResultsLabel = new Label
            {
                AutomationId = "NoResultsLabel",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                IsVisible = false,
                Text = Translate("NoResultsInfo"),
                TextColor = FindResource<Color>("PrimaryDefault"),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(noResultsLabel, 2);
            noResultsLabel.Triggers.Add(new MultiTrigger(typeof(Label))
            {
                Conditions =
                {
                    new BindingCondition { Binding = new Binding("IsBusy"), Value = "False" },
                    new BindingCondition { Binding = new Binding("WasBusy"), Value = "True" },
                    new BindingCondition { Binding = new Binding("IsCollectionEmpty"), Value = "True" }
                },
                Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = true } }
            });

            var loadingLabel = new Label
            {
                AutomationId = "LoadingDataLabel",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                IsVisible = false,
                Text = Translate("LoadingDataMessage"),
                TextColor = FindResource<Color>("PrimaryDefault"),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(loadingLabel, 2);
            loadingLabel.Triggers.Add(new MultiTrigger(typeof(Label))
            {
                Conditions =
                {
                    new BindingCondition { Binding = new Binding("IsBusy"), Value = "True" },
                    new BindingCondition { Binding = new Binding("IsCollectionEmpty"), Value = "True" }
                },
                Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = true } }
            });

            var visitsView = new CollectionView
            {
                AutomationId = "BusinessLoungeVisits",
                BackgroundColor = FindResource<Color>("ViewBackgroundColor")
            };
            visitsView.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("IsCollectionEmpty", converter: inverseBoolConverter));
            visitsView.ItemTapped += BusinessLoungeVisits_ItemTapped;
            visitsView.SetBinding(CollectionView.ItemsSourceProperty, "FilteredBusinessLoungeVisits");
            visitsView.SetValue(CollectionView.ItemTemplateProperty, new DataTemplate(LoadBusinessLoungeVisitTemplate));

            var scrollView = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = visitsView
            };
            Grid.SetRow(scrollView, 2);

            var addItem = new ToolbarItem
            {
                AutomationId = "AddButton",
                DisabledColor = FindResource<Color>("ToolbarItemDisabledColor"),
                Text = Translate("Add")
            };
            addItem.SetBinding(ToolbarItem.CommandProperty, "AddCommand");
            addItem.SetValue(ToolbarItem.IconProperty, "th-add");
            addItem.SetDynamicResource(ToolbarItem.ColorProperty, "Primary");

            var continueItem = new ToolbarItem
            {
                AutomationId = "ContinueButton",
                BackgroundColor = FindResource<Color>("CentreCategoryColor"),
                DisabledBackgroundColor = FindResource<Color>("ToolbarItemDisabledColor"),
                Text = Translate("BtnContinue")
            };
            continueItem.SetBinding(ToolbarItem.CommandProperty, "ContinueCommand");
            continueItem.SetValue(ToolbarItem.DisabledColorProperty, Color.White);
            continueItem.SetValue(ToolbarItem.IconProperty, "thl-arrow-circle-right");
            continueItem.SetValue(ToolbarItem.ColorProperty, Color.White);

            var toolbar = new Toolbar
            {
                AutomationId = "Toolbar",
                BackgroundColor = FindResource<Color>("CentreCategoryToolbarBackgroundColor"),
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetRow(toolbar, 3);
            toolbar.LeftItems.Add(addItem);
            toolbar.RightItem = continueItem;
            Toolbar = toolbar;

            var rootGrid = new Grid
            {
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                },
                Children = { contextView, searchGrid, noResultsLabel, loadingLabel, scrollView, toolbar }
            };

            SetValue(BaseContentPage.ViewContentProperty, rootGrid);
        }

        /// <summary>
        /// Reads application-level resources, so a missing key or a mismatched type makes
        /// construction fail.
        /// </summary>
        private static T FindResource<T>(string key)
            => (T)Application.Current.Resources[key];

        private static string Translate(string key)
            => (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);

        #region Event Handlers

        private void BusinessLoungeVisits_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Taps are ignored unless the binding context is this view model and it has a select
            // command.
            if (!(BindingContext is BusinessLoungeVisitsViewModel viewModel)
                || viewModel.SelectCommand is null)
            {
                return;
            }

            viewModel.SelectCommand.Execute(e.Item);
        }
        #endregion

        #region IDisposable Implementation

        public override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        #endregion
    }
}
