/*
 * Builds the time-off page in code: named elements, converters, toolbar commands, a grouped
 * refreshable list with a load-more footer, and status labels shown by triggers.
 */
using global::Xamarin.Forms;
using global::Xamarin.Forms.Internals;
using global::Fenmetor.BribeTec.Client.Converters;
using global::Fenmetor.BribeTec.Client.Core.ViewModels;
using global::Fenmetor.BribeTec.Client.Resources;
using global::Fenmetor.BribeTec.Client.Views.Pages;
using global::Fenmetor.BribeTec.Common;

namespace Fenmetor.BribeTec.Client.Views
{
	public partial class ViewTimeOffView : BaseContentPage, IView<ViewTimeOffViewModel>
	{
		private ViewTimeOffView ViewTimeOffRootView;
		private StackLayout ContentView;
		private ListView GroupedTimeOff;
		private Button LoadMoreBtn;

		/// <summary>
		/// The list and both labels start hidden, and multi-triggers on view-model flags make them
		/// visible.
		/// </summary>
		private void InitializeComponent()
		{
			var resourceDictionary = new ResourceDictionary();
			var toolbarItem = new ToolbarItem();
			var toolbarItem1 = new ToolbarItem();
			var contentView = new StackLayout();
			var groupedTimeOff = new ListView();
			var footer = new StackLayout();
			var loadMoreBtn = new Button();
			var label = new Label();
			var label1 = new Label();

			INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
			NameScope.SetNameScope(this, nameScope);
			nameScope.RegisterName("ViewTimeOffRootView", this);
			if (StyleId == null) StyleId = "ViewTimeOffRootView";
			nameScope.RegisterName("ContentView", contentView);
			if (contentView.StyleId == null) contentView.StyleId = "ContentView";
			nameScope.RegisterName("GroupedTimeOff", groupedTimeOff);
			if (groupedTimeOff.StyleId == null) groupedTimeOff.StyleId = "GroupedTimeOff";
			nameScope.RegisterName("LoadMoreBtn", loadMoreBtn);
			if (loadMoreBtn.StyleId == null) loadMoreBtn.StyleId = "LoadMoreBtn";
			ViewTimeOffRootView = this;
			ContentView = contentView;
			GroupedTimeOff = groupedTimeOff;
			LoadMoreBtn = loadMoreBtn;

			this.Resources = resourceDictionary;
			resourceDictionary.Add("DateTimeFormatConverter", new DateTimeFormatConverter());
			resourceDictionary.Add("absenceRequestStatusVisibilityConverter", new AbsenceRequestStatusVisibilityConverter());
			resourceDictionary.Add("uppercaseConverter", new UppercaseConverter());
			resourceDictionary.Add("boolToOpacityConverter", new BoolToOpacityConverter());
			resourceDictionary.Add("inverseBoolConverter", new InverseBoolConverter());

			this.SetBinding(Page.TitleProperty, new Binding("Title"));
			this.SetValue(Element.AutomationIdProperty, "ViewTimeOffPage");
			this.BackgroundColor = (Color)Application.Current.Resources["ViewBackgroundColor"];
			this.SetBinding(BaseContentPage.IsBusyProperty, new Binding("IsBusy", BindingMode.OneWay));
			this.SetBinding(BaseContentPage.NetworkConnectionEnabledProperty, new Binding("NetworkConnectionEnabled", BindingMode.TwoWay));

			toolbarItem.SetValue(Element.AutomationIdProperty, "BookTimeOff");
			toolbarItem.SetBinding(MenuItem.CommandProperty, new Binding("BookTimeOffCommand"));
			toolbarItem.IconImageSource = "plus.png";
			toolbarItem.Text = (string)new TranslateExtension { Text = "BookTimeOff" }.ProvideValue(null);
			this.ToolbarItems.Add(toolbarItem);

			toolbarItem1.SetValue(Element.AutomationIdProperty, "Search");
			toolbarItem1.SetBinding(MenuItem.CommandProperty, new Binding("SearchCommand"));
			toolbarItem1.Icon = "search.png";
			toolbarItem1.Text = (string)new TranslateExtension { Text = "LblSearch" }.ProvideValue(null);
			this.ToolbarItems.Add(toolbarItem1);

			contentView.HorizontalOptions = LayoutOptions.FillAndExpand;
			contentView.Orientation = StackOrientation.Vertical;
			contentView.Spacing = 0.0;
			contentView.VerticalOptions = LayoutOptions.FillAndExpand;

			groupedTimeOff.SetValue(Element.AutomationIdProperty, "GroupedTimeOffList");
			groupedTimeOff.GroupDisplayBinding = new Binding("Name");
			groupedTimeOff.IsGroupingEnabled = true;
			groupedTimeOff.SetBinding(ListView.IsPullToRefreshEnabledProperty, new Binding("NetworkConnectionEnabled"));
			groupedTimeOff.SetBinding(ListView.IsRefreshingProperty, new Binding("IsRefreshing"));
			groupedTimeOff.IsVisible = false;
			groupedTimeOff.SetBinding(ListView.ItemsSourceProperty, new Binding("GroupedTimeOffRequests"));
			groupedTimeOff.SetBinding(ListView.RefreshCommandProperty, new Binding("LoadTimeOffRequestsCommand"));
			groupedTimeOff.Style = (Style)Application.Current.Resources["List"];

			var trigger = new MultiTrigger(typeof(ListView));
			trigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsAnyTimeOffRequest"), Value = "True" });
			trigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
			groupedTimeOff.Triggers.Add(trigger);

			groupedTimeOff.GroupHeaderTemplate = CreateGroupHeaderTemplate();

			var itemLoader = new AbsenceRequestCellTemplate();
			var dataTemplate1 = new DataTemplate(itemLoader.LoadDataTemplate);
			itemLoader.parentValues = new object[] { dataTemplate1, groupedTimeOff, contentView, this };
			groupedTimeOff.ItemTemplate = dataTemplate1;

			footer.Style = (Style)Application.Current.Resources["BookTimeOffButtonContainer"];
			loadMoreBtn.SetValue(Element.AutomationIdProperty, "LoadMoreBtn");
			loadMoreBtn.SetBinding(Button.CommandProperty, new Binding("LoadMoreTimeOffRequestsCommand"));
			loadMoreBtn.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsBusy", converter: (IValueConverter)resourceDictionary["inverseBoolConverter"]));
			loadMoreBtn.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasMoreTimeOffRequests"));
			loadMoreBtn.Style = (Style)Application.Current.Resources["BookTimeOffButton"];
			loadMoreBtn.Text = (string)new TranslateExtension { Text = "LoadMore" }.ProvideValue(null);
			footer.Children.Add(loadMoreBtn);
			groupedTimeOff.Footer = footer;
			contentView.Children.Add(groupedTimeOff);

			label.Margin = new Thickness(16.0);
			label.SetValue(Element.AutomationIdProperty, "NoItemsLbl");
			label.FontSize = 14.0;
			label.HorizontalOptions = LayoutOptions.CenterAndExpand;
			label.IsVisible = false;
			label.Text = (string)new TranslateExtension { Text = "CurrentlyThereAreNoItems" }.ProvideValue(null);
			label.TextColor = (Color)Application.Current.Resources["PrimaryDefault"];
			label.VerticalOptions = LayoutOptions.CenterAndExpand;
			var labelTrigger = new MultiTrigger(typeof(Label));
			labelTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsBusy"), Value = "False" });
			labelTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("WasBusy"), Value = "True" });
			labelTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsAnyTimeOffRequest"), Value = "False" });
			labelTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
			label.Triggers.Add(labelTrigger);
			contentView.Children.Add(label);

			label1.Margin = new Thickness(16.0);
			label1.SetValue(Element.AutomationIdProperty, "LoadingDataMessage");
			label1.FontSize = 14.0;
			label1.HorizontalOptions = LayoutOptions.CenterAndExpand;
			label1.IsVisible = false;
			label1.Text = (string)new TranslateExtension { Text = "LoadingDataMessage" }.ProvideValue(null);
			label1.TextColor = (Color)Application.Current.Resources["PrimaryDefault"];
			label1.VerticalOptions = LayoutOptions.CenterAndExpand;
			var trigger1 = new MultiTrigger(typeof(Label));
			trigger1.Conditions.Add(new BindingCondition { Binding = new Binding("IsBusy"), Value = "True" });
			trigger1.Conditions.Add(new BindingCondition { Binding = new Binding("IsAnyTimeOffRequest"), Value = "False" });
			trigger1.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
			label1.Triggers.Add(trigger1);
			contentView.Children.Add(label1);

			this.SetValue(BaseContentPage.ViewContentProperty, contentView);
		}
	}
}
