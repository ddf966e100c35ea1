/*
 * Builds a billing page in code that lists previous invoices and binds it to a
 * PreviousInvoicesViewModel supplied as BindingContext. InitializeComponent fills a four-row grid
 * with the customer context, a debounced search entry, the invoice list or status labels, and a
 * continue toolbar. Lifecycle calls and row taps are handed to the view model.
 */
using System;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Converters;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Interfaces.Services;
using Fenmetor.BribeTec.Client.Core.Services.Utils;
using Fenmetor.BribeTec.Client.Core.ViewModels.Billing;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Billing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PreviousInvoicesView : BaseContentPage, IView<PreviousInvoicesViewModel>
    {
        private PreviousInvoicesView PreviousInvoicesRootView;
        private SearchEntry SearchEntry;
        private ListView PreviousInvoicesListView;
        private Button LoadMoreBtn;
        private CustomControls.Toolbar ContinueToolbar;

        public PreviousInvoicesView()
        {
            InitializeComponent ();
            this.SetBinding(IsBusyProperty, nameof(ViewModel.IsBusy));
        }

        /// <summary>
        /// Null until BindingContext holds a PreviousInvoicesViewModel, so the lifecycle methods
        /// below would throw before that.
        /// </summary>
        public PreviousInvoicesViewModel ViewModel => BindingContext as PreviousInvoicesViewModel;

        public async Task<bool> OnWillDisappearAsync()
        {
            return await this.ViewModel.OnWillDisappearAsync();
        }

        public async Task InitializeAsync()
        {
            await ViewModel.InitializeAsync();
        }

        public async Task CleanUpAsync()
        {
            await ViewModel.CleanUpAsync();
        }

        private async void PreviousInvoicesListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // A null Item passes through as null, but an item of any other type makes the cast
            // throw.
            InvoiceViewModel invoiceVM = (InvoiceViewModel)((e as ItemTappedEventArgs)?.Item);
            await ViewModel.GoToInvoiceCommand.ExecuteIfCanAsync(invoiceVM);
        }

        private void InitializeComponent()
        {
            Resources = new ResourceDictionary
            {
                { "DateTimeFormatConverter", new DateTimeFormatConverter() },
                { "PreviousInvoicesTextColorConverter", new PreviousInvoicesTextColorConverter() },
                { "InverseBoolConverter", new InverseBoolConverter() }
            };

            PreviousInvoicesRootView = this;
            this.SetBinding(TitleProperty, "Title");
            AutomationId = "PreviousInvoicesRootView";
            BackgroundColor = (Color)GetStaticResource("ViewBackgroundColor");
            this.SetBinding(BaseContentPage.IsBusyProperty, "IsBusy");

            var grid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                },
                RowSpacing = 0
            };

            var customerContextView = new ContextView
            {
                AutomationId = "CustomerContextMenuItem"
            };
            customerContextView.SetBinding(ContextView.TitleProperty, "Context.SelectedAccount.Name");
            customerContextView.SetBinding(ContextView.CommandProperty, "ChangeCustomerCommand");
            customerContextView.SetBinding(ContextView.DescriptionProperty, "Context.SelectedAccount.Email");
            customerContextView.SetBinding(VisualElement.IsVisibleProperty, "HasCustomerContext");
            customerContextView.Style = (Style)GetStaticResource("CustomerContextViewStyle");
            grid.Children.Add(customerContextView);

            var searchContainer = new ContentView
            {
                Padding = new Thickness(16, 12),
                BackgroundColor = Color.White
            };
            Grid.SetRow(searchContainer, 1);

            SearchEntry = new SearchEntry
            {
                Margin = new Thickness(3, 0, 0, 0),
                AutomationId = "EntrySearch"
            };
            SearchEntry.SetDynamicResource(SearchEntry.BorderColorProperty, "Primary");
            SearchEntry.SetValue(SearchEntry.DelayProperty, 500);
            SearchEntry.SetValue(SearchEntry.MinimumLengthProperty, 3);
            SearchEntry.Placeholder = Translate("LblSearch");
            SearchEntry.SetBinding(SearchEntry.ReturnCommandProperty, "SearchInvoicesCommand");
            SearchEntry.SetBinding(SearchEntry.SearchCommandProperty, "SearchInvoicesCommand");
            SearchEntry.SetBinding(SearchEntry.TextProperty, "Filter");
            searchContainer.Content = SearchEntry;
            grid.Children.Add(searchContainer);

            var noResultsLabel = new Label
            {
                AutomationId = "NoResultsInfoLabel",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                IsVisible = false,
                Text = Translate("NoResultsInfo"),
                TextColor = (Color)GetStaticResource("PrimaryDefault"),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(noResultsLabel, 2);
            var noResultsTrigger = new MultiTrigger(typeof(Label));
            noResultsTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsBusy"), Value = "False" });
            noResultsTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("WasBusy"), Value = "True" });
            noResultsTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsInvoiceCollectionEmpty"), Value = "True" });
            noResultsTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
            noResultsLabel.Triggers.Add(noResultsTrigger);
            grid.Children.Add(noResultsLabel);

            var loadingLabel = new Label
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
            Grid.SetRow(loadingLabel, 2);
            var loadingTrigger = new MultiTrigger(typeof(Label));
            loadingTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsBusy"), Value = "True" });
            loadingTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsInvoiceCollectionEmpty"), Value = "True" });
            loadingTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
            loadingLabel.Triggers.Add(loadingTrigger);
            grid.Children.Add(loadingLabel);

            var invoicesLayout = new StackLayout();
            Grid.SetRow(invoicesLayout, 2);

            var inverseBoolConverter = (IValueConverter)GetStaticResource("InverseBoolConverter");

            PreviousInvoicesListView = new ListView
            {
                AutomationId = "PreviousInvoicesList",
                HasUnevenRows = false,
                IsPullToRefreshEnabled = false,
                RowHeight = 62,
                SelectionMode = ListViewSelectionMode.None,
                SeparatorColor = Color.Transparent,
                SeparatorVisibility = SeparatorVisibility.None
            };
            PreviousInvoicesListView.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsInvoiceCollectionEmpty", converter: inverseBoolConverter));
            PreviousInvoicesListView.ItemTapped += PreviousInvoicesListView_ItemTapped;
            PreviousInvoicesListView.SetBinding(ListView.ItemsSourceProperty, "Invoices");
            PreviousInvoicesListView.Style = (Style)GetStaticResource("List");
            PreviousInvoicesListView.ItemTemplate = new DataTemplate(CreateInvoiceCell);

            var footer = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Style = (Style)GetStaticResource("BookTimeOffButtonContainer"),
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            LoadMoreBtn = new Button
            {
                AutomationId = "LoadMoreBtn"
            };
            LoadMoreBtn.SetBinding(Button.CommandProperty, "LoadMoreCommand");
            LoadMoreBtn.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsBusy", converter: inverseBoolConverter));
            LoadMoreBtn.SetBinding(VisualElement.IsVisibleProperty, "HasMore");
            LoadMoreBtn.Style = (Style)GetStaticResource("BookTimeOffButton");
            LoadMoreBtn.Text = Translate("LblLoadMore");
            footer.Children.Add(LoadMoreBtn);
            PreviousInvoicesListView.Footer = footer;

            var listContainer = new ContentView
            {
                Content = PreviousInvoicesListView
            };
            invoicesLayout.Children.Add(listContainer);

            var vatTaxLabel = new Label
            {
                Margin = new Thickness(0, 0, 10, 0),
                AutomationId = "VatTaxLabel"
            };
            vatTaxLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsInvoiceCollectionEmpty", converter: inverseBoolConverter));
            vatTaxLabel.Style = (Style)GetStaticResource("TaxVatLabelStyle");
            vatTaxLabel.Text = Translate("VatTaxLbl");
            invoicesLayout.Children.Add(vatTaxLabel);

            var hiddenInvoicesLabel = new Label
            {
                AutomationId = "HiddenInvoicesLabel",
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Center
            };
            hiddenInvoicesLabel.SetBinding(VisualElement.IsVisibleProperty, "CanHaveHiddenInvoices");
            hiddenInvoicesLabel.Text = Translate("TransactionErrorLbl");
            hiddenInvoicesLabel.TextColor = (Color)GetStaticResource("PrimaryDefault");
            hiddenInvoicesLabel.VerticalOptions = LayoutOptions.Center;
            invoicesLayout.Children.Add(hiddenInvoicesLabel);

            grid.Children.Add(invoicesLayout);

            ContinueToolbar = new CustomControls.Toolbar
            {
                AutomationId = "Toolbar",
                BackgroundColor = (Color)GetStaticResource("ToolbarBackgroundColor"),
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetRow(ContinueToolbar, 3);
            Grid.SetColumn(ContinueToolbar, 0);

            var continueItem = new CustomControls.ToolbarItem
            {
                AutomationId = "ContinueButton"
            };
            continueItem.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
            continueItem.SetBinding(CustomControls.ToolbarItem.CommandProperty, "ContinueCommand");
            continueItem.DisabledBackgroundColor = (Color)GetStaticResource("ToolbarItemDisabledColor");
            continueItem.SetValue(CustomControls.ToolbarItem.DisabledColorProperty, Color.White);
            continueItem.SetValue(CustomControls.ToolbarItem.IconProperty, "thl-arrow-circle-right");
            continueItem.Text = Translate("BtnContinue");
            continueItem.SetValue(CustomControls.ToolbarItem.ColorProperty, Color.White);
            ContinueToolbar.RightItem = continueItem;
            grid.Children.Add(ContinueToolbar);

            SetValue(BaseContentPage.ViewContentProperty, grid);
        }

        /// <summary>
        /// Page-local converters are found first. Other keys fall back to the application
        /// resources.
        /// </summary>
        private object GetStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
            {
                return value;
            }

            return Application.Current.Resources[key];
        }

        private static string Translate(string key)
        {
            // Resolves the localized text through the markup extension directly, passing no
            // service provider.
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }
    }
}
