/*
 * Builds a documents-and-emails page entirely in code: a grid with a customer header, a search and
 * filter area, a middle row shared by a no-results label, a loading label and the list, and a
 * bottom toolbar. Triggers on the view model's IsBusy, IsDocumentListEmpty and WasBusy decide
 * which middle-row view shows.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Fenmetor.BribeTec.Client.Core.ViewModels.Documents;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Services;
using Fenmetor.BribeTec.Client.Views.Documents.PopUp;
using Fenmetor.BribeTec.Client.Core;
using Fenmetor.BribeTec.Client.Converters;
using Fenmetor.BribeTec.Client.Resources;
using Controls = Fenmetor.BribeTec.Client.Views.CustomControls;

namespace Fenmetor.BribeTec.Client.Views.Documents
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentsAndEmailsView : BaseContentPage, IView<DocumentsAndEmailsViewModel>
	{
		public DocumentsAndEmailsView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Replacing Resources first leaves only the three converters local, so every later
		/// FindResource for colors, styles and fonts falls through to application resources.
		/// </summary>
		private void InitializeComponent()
		{
			DocumentsAndEmailsRootView = this;

			Resources = new ResourceDictionary
			{
				{ "InverseBoolConverter", new InverseBoolConverter() },
				{ "DocumentTypeToIconConverter", new DocumentTypeToIconConverter() },
				{ "DateTimeToLocalFormattedConverter", new DateTimeToLocalFormattedConverter() }
			};

			SetBinding(Page.TitleProperty, "Title");
			BackgroundColor = FindResource<Color>("ViewBackgroundColor");
			SetBinding(BaseContentPage.IsBusyProperty, new Binding("IsBusy", BindingMode.OneWay));

			var content = new Grid
			{
				RowDefinitions =
				{
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Star },
					new RowDefinition { Height = GridLength.Auto }
				},
				RowSpacing = 3
			};

			// Customer context
			var contextView = new Controls.ContextView
			{
				AutomationId = "CustomerContextMenuItem",
				Style = FindResource<Style>("CustomerContextViewStyle")
			};
			contextView.SetBinding(Controls.ContextView.TitleProperty, "Context.SelectedAccount.Name");
			contextView.SetBinding(Controls.ContextView.CommandProperty, "CustomerPickerCommand");
			contextView.SetBinding(Controls.ContextView.DescriptionProperty, "Context.SelectedAccount.Email");
			contextView.SetBinding(VisualElement.IsVisibleProperty, "HasCustomerContext");
			content.Children.Add(contextView);

			// Search and filter area
			var filterArea = new Grid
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
			Grid.SetRow(filterArea, 1);

			var searchBar = new StackLayout
			{
				Padding = new Thickness(16, 12, 16, 0),
				Orientation = StackOrientation.Horizontal,
				Spacing = 16
			};

			var searchContainer = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			Grid.SetRow(searchContainer, 0);
			Grid.SetColumn(searchContainer, 0);

			SearchEntry = new Controls.SearchEntry
			{
				Margin = new Thickness(3, 0, 0, 0),
				AutomationId = "EntrySearch",
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			SearchEntry.SetDynamicResource(Controls.SearchEntry.BorderColorProperty, "Primary");
			SearchEntry.SetValue(Controls.SearchEntry.DelayProperty, 500);
			SearchEntry.SetValue(Controls.SearchEntry.MinimumLengthProperty, 4);
			SearchEntry.Placeholder = Translate("LblSearch");
			SearchEntry.SetBinding(Controls.SearchEntry.ReturnCommandProperty, "FilterCommand");
			SearchEntry.SetBinding(Controls.SearchEntry.SearchCommandProperty, "FilterCommand");
			SearchEntry.SetBinding(Controls.SearchEntry.TextProperty, "Filter");
			searchContainer.Children.Add(SearchEntry);
			searchBar.Children.Add(searchContainer);

			var filterButtonContainer = new StackLayout();
			Grid.SetRow(filterButtonContainer, 0);
			Grid.SetColumn(filterButtonContainer, 1);

			FilterButton = new Controls.FontIcon
			{
				Margin = new Thickness(3, 0, 0, 0),
				AutomationId = "OpenFilter",
				VerticalOptions = LayoutOptions.Center
			};
			FilterButton.SetValue(Label.FontSizeProperty, 32d);
			FilterButton.SetValue(Controls.FontIcon.IconProperty, "thl-filter-outline");
			FilterButton.SetDynamicResource(Label.TextColorProperty, "Primary");

			var openFilterTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			openFilterTap.SetBinding(TapGestureRecognizer.CommandProperty, "OpenFilterCommand");
			FilterButton.GestureRecognizers.Add(openFilterTap);

			filterButtonContainer.Children.Add(FilterButton);
			searchBar.Children.Add(filterButtonContainer);
			filterArea.Children.Add(searchBar);

			var appliedFilters = new Controls.WrapView
			{
				AutomationId = "RemoveFilter",
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			Grid.SetRow(appliedFilters, 1);
			Grid.SetColumn(appliedFilters, 0);
			appliedFilters.SetValue(Layout.PaddingProperty, new Thickness(16, 0, 16, 5));
			appliedFilters.SetBinding(Controls.WrapView.ItemsSourceProperty, "FiltersApplied");
			appliedFilters.SetValue(Controls.WrapView.ItemTemplateProperty, new DataTemplate(CreateFilterItemView));
			filterArea.Children.Add(appliedFilters);

			content.Children.Add(filterArea);

			// No results message
			var noResultsInfo = new Label
			{
				AutomationId = "NoResultsInfo",
				FontSize = 14,
				HorizontalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				IsVisible = false,
				Text = Translate("NoResultsInfo"),
				TextColor = FindResource<Color>("PrimaryDefault"),
				VerticalOptions = LayoutOptions.Center
			};
			Grid.SetRow(noResultsInfo, 2);
			noResultsInfo.Triggers.Add(new MultiTrigger(typeof(Label))
			{
				Conditions =
				{
					new BindingCondition { Binding = new Binding("IsBusy", BindingMode.OneWay), Value = "False" },
					new BindingCondition { Binding = new Binding("IsDocumentListEmpty", BindingMode.OneWay), Value = "True" },
					new BindingCondition { Binding = new Binding("WasBusy"), Value = "True" }
				},
				Setters =
				{
					new Setter { Property = VisualElement.IsVisibleProperty, Value = true }
				}
			});
			content.Children.Add(noResultsInfo);

			// Loading message
			var loadingDataMessage = new Label
			{
				AutomationId = "LoadingDataMessage",
				FontSize = 14,
				HorizontalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				IsVisible = false,
				Text = Translate("LoadingDataMessage"),
				TextColor = FindResource<Color>("PrimaryDefault"),
				VerticalOptions = LayoutOptions.Center
			};
			Grid.SetRow(loadingDataMessage, 2);
			loadingDataMessage.Triggers.Add(new MultiTrigger(typeof(Label))
			{
				Conditions =
				{
					new BindingCondition { Binding = new Binding("IsBusy", BindingMode.OneWay), Value = "True" },
					new BindingCondition { Binding = new Binding("IsDocumentListEmpty", BindingMode.OneWay), Value = "True" }
				},
				Setters =
				{
					new Setter { Property = VisualElement.IsVisibleProperty, Value = true }
				}
			});
			content.Children.Add(loadingDataMessage);

			// Documents and e-mails list
			DocumentsAndEmailsList = new ListView
			{
				AutomationId = "DocumentsAndEmailsList",
				HasUnevenRows = false,
				IsPullToRefreshEnabled = false,
				IsVisible = false,
				RowHeight = 62,
				SelectionMode = ListViewSelectionMode.None,
				SeparatorColor = Color.Transparent,
				SeparatorVisibility = SeparatorVisibility.None,
				Style = FindResource<Style>("List")
			};
			Grid.SetRow(DocumentsAndEmailsList, 2);
			DocumentsAndEmailsList.ItemTapped += DocumentsAndEmailsList_ItemTapped;
			DocumentsAndEmailsList.SetBinding(ListView.ItemsSourceProperty, "SearchResult.FilteredCollection");
			DocumentsAndEmailsList.Triggers.Add(new MultiTrigger(typeof(ListView))
			{
				Conditions =
				{
					new BindingCondition { Binding = new Binding("IsDocumentListEmpty"), Value = "False" }
				},
				Setters =
				{
					new Setter { Property = VisualElement.IsVisibleProperty, Value = true }
				}
			});
			DocumentsAndEmailsList.ItemTemplate = new DataTemplate(CreateDocumentCell);
			content.Children.Add(DocumentsAndEmailsList);

			// Toolbar
			Toolbar = new Controls.Toolbar
			{
				AutomationId = "Toolbar",
				BackgroundColor = FindResource<Color>("CustomerCategoryToolbarBackgroundColor"),
				VerticalOptions = LayoutOptions.End
			};
			Grid.SetRow(Toolbar, 3);

			var addDocumentItem = CreateToolbarItem("AddDocument", "AddDocumentCommand", "thl-file-add", "LblAdd");
			addDocumentItem.IsVisible = true;
			Toolbar.LeftItems.Add(addDocumentItem);

			var deleteItem = CreateToolbarItem("Delete", "DeleteCommand", "thl-trash", "LblDelete");
			Toolbar.LeftItems.Add(deleteItem);

			var continueItem = CreateToolbarItem("Continue", "ContinueCommand", "thl-eye-interface", "View");
			continueItem.WidthRequest = 70;
			Toolbar.LeftItems.Add(continueItem);

			content.Children.Add(Toolbar);

			SetValue(BaseContentPage.ViewContentProperty, content);
		}

		private Controls.ToolbarItem CreateToolbarItem(string automationId, string commandPath, string icon, string textKey)
		{
			var item = new Controls.ToolbarItem
			{
				AutomationId = automationId,
				DisabledColor = FindResource<Color>("ToolbarItemDisabledColor"),
				FontFamily = FindResource<string>("CatamaranSemiBold"),
				Text = Translate(textKey)
			};
			item.SetBinding(Controls.ToolbarItem.CommandProperty, commandPath);
			item.SetValue(Controls.ToolbarItem.IconProperty, icon);
			item.SetDynamicResource(Controls.ToolbarItem.ColorProperty, "Primary");
			return item;
		}

		private static string Translate(string key)
		{
			return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
		}

		private T FindResource<T>(string key)
		{
			// The page dictionary is checked before the application one, so a local key shadows a
			// global one.
			if (Resources.TryGetValue(key, out var value)
				|| (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value)))
			{
				return (T)value;
			}

			// A missing key throws while the page is being built, so construction fails rather
			// than showing a default.
			throw new ArgumentException($"Resource '{key}' not found.", nameof(key));
		}
	}
}
