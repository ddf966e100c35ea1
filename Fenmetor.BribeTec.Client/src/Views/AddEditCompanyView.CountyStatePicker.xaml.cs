/*
 * Builds the row template for the county/state picker in the add/edit company page: each row is a
 * white two-column grid with the state name and a check icon. FindResource supplies fonts, colours
 * and the converter, looking in page resources first and then in application resources.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Core.ViewModels.CompanyDetails;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views
{
	public partial class AddEditCompanyView : BaseContentPage, IView<AddCompanyViewModel>, IView<EditCompanyViewModel>
	{
		private DataTemplate CreateCountyStatePickerItemTemplate()
		{
			// The factory runs once per realised row, so each row gets its own cell, and the icon
			// binding below captures that cell.
			return new DataTemplate(() =>
			{
				var countyStatePickerItemViewCell = new ViewCellTransparent
				{
					StyleId = "CountyStatePickerItemViewCell"
				};

				var grid = new Grid
				{
					Margin = new Thickness(0, 2, 0, 0),
					Padding = new Thickness(7),
					BackgroundColor = Color.White,
					ColumnSpacing = 16,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.Center
				};
				// Column 0 takes the remaining width, so long names truncate at the tail, while
				// column 1 sizes to the icon.
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

				var stateName = new Label
				{
					AutomationId = "StateName",
					FontFamily = (string)FindResource("CatamaranSemiBold"),
					FontSize = 16,
					HorizontalOptions = LayoutOptions.StartAndExpand,
					LineBreakMode = LineBreakMode.TailTruncation,
					TextColor = (Color)FindResource("MainTextColor"),
					VerticalOptions = LayoutOptions.Center
				};
				stateName.SetBinding(Label.TextProperty, "StateName");
				Grid.SetColumn(stateName, 0);
				grid.Children.Add(stateName);

				var stateIcon = new FontIcon
				{
					AutomationId = "StateIcon",
					FontSize = 16,
					HorizontalOptions = LayoutOptions.End,
					InputTransparent = true,
					VerticalOptions = LayoutOptions.Center
				};
				stateIcon.SetValue(FontIcon.IconProperty, "th-check-square");
				// The source is the named root element rather than the row's own context, so the
				// path reads the page view model's CountyStateProvince; passing this row's cell as
				// the converter parameter gives the converter the row to compare against.
				stateIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding(
					"BindingContext.CountyStateProvince",
					converter: (IValueConverter)FindResource("SelectedItemComparisonConverter"),
					converterParameter: countyStatePickerItemViewCell,
					source: this.FindByName<object>("AddCompanyRootView")));
				stateIcon.SetDynamicResource(Label.TextColorProperty, "Primary");
				Grid.SetColumn(stateIcon, 1);
				grid.Children.Add(stateIcon);

				countyStatePickerItemViewCell.View = grid;
				return countyStatePickerItemViewCell;
			});
		}

		private object FindResource(string key)
		{
			// A page-level entry overrides an application one; if neither dictionary has the key,
			// the application indexer throws KeyNotFoundException.
			if (Resources != null && Resources.TryGetValue(key, out var value))
			{
				return value;
			}

			return Application.Current.Resources[key];
		}
	}
}
