/*
 * Builds, in code rather than XAML, the list cell for one day of a partial-day time-off booking: a
 * card with the formatted date and, on working days, an AM and a PM label and checkbox.
 * CreatePartialDayCell builds the layout and calls the two half-day helpers once for each half.
 * Every style and converter comes through FindResource, which checks the page's resources before
 * the application's. Cell bindings resolve against each list item's Date, IsWorkingDay, AM and PM,
 * while checkbox enablement binds to the root view's ViewModel.IsBusy.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Util.FormatSource;

namespace Fenmetor.BribeTec.Client.Views
{
	public partial class BookTimeOffPartialDaysView : BaseContentPage, IView<BookTimeOffPartialDaysViewModel>
	{
		private ViewCell CreatePartialDayCell()
		{
			var cell = new ViewCell { AutomationId = "PartialDayCell" };

			var container = new StackLayout
			{
				HeightRequest = 48d,
				Style = (Style)FindResource("ListItemContainer")
			};
			// Non-working days stay in the list but are dimmed through the opacity converter
			// rather than hidden.
			container.SetBinding(VisualElement.OpacityProperty,
				new Binding("IsWorkingDay", converter: (IValueConverter)FindResource("absenceRequestDayOpacityConverter")));

			var card = new Frame { Style = (Style)FindResource("CardStyle") };

			var grid = new Grid
			{
				Padding = new Thickness(12d, 6d),
				Style = (Style)FindResource("ListItem")
			};
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			// Two equal star columns split the row width evenly between the date title and the
			// half-day controls.
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50d, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50d, GridUnitType.Star) });

			var dayTitle = new Label { AutomationId = "DayTitle" };
			Grid.SetRow(dayTitle, 0);
			Grid.SetColumn(dayTitle, 0);
			dayTitle.SetDynamicResource(VisualElement.StyleProperty, "ListItemMainTextStyle");
			dayTitle.SetBinding(Label.TextProperty,
				new Binding("Date",
					converter: (IValueConverter)FindResource("DateTimeFormatConverter"),
					converterParameter: DateTimeFormats.DateWithDayName));
			grid.Children.Add(dayTitle);

			var halves = new StackLayout
			{
				HorizontalOptions = LayoutOptions.End,
				Orientation = StackOrientation.Horizontal,
				Spacing = 8d
			};
			Grid.SetRow(halves, 0);
			Grid.SetColumn(halves, 1);
			// The half-day choices are hidden entirely on non-working days.
			halves.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsWorkingDay"));

			halves.Children.Add(CreateHalfDayLabel("AMLbl", "AM"));
			halves.Children.Add(CreateHalfDayCheckBox("AMCheckbox", "AM"));
			halves.Children.Add(CreateHalfDayLabel("PMLbl", "PM"));
			halves.Children.Add(CreateHalfDayCheckBox("PMCheckbox", "PM"));

			grid.Children.Add(halves);
			card.Content = grid;
			container.Children.Add(card);
			cell.View = container;
			return cell;
		}

		private Label CreateHalfDayLabel(string automationId, string half)
		{
			var label = new Label
			{
				AutomationId = automationId,
				Style = (Style)FindResource("CheckboxLabelStyle"),
				Text = (string)((IMarkupExtension)new TranslateExtension { Text = half }).ProvideValue(null)
			};
			label.SetBinding(Label.TextColorProperty,
				new Binding(half, converter: (IValueConverter)FindResource("checkboxColorConverter")));
			return label;
		}

		private CheckBox CreateHalfDayCheckBox(string automationId, string half)
		{
			var checkBox = new CheckBox
			{
				AutomationId = automationId,
				HorizontalOptions = LayoutOptions.Start
			};
			checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding(half));
			// The explicit source makes this binding ignore the item context, and the inverse
			// converter disables every checkbox while the view model is busy.
			checkBox.SetBinding(VisualElement.IsEnabledProperty,
				new Binding("ViewModel.IsBusy",
					converter: (IValueConverter)FindResource("inverseBoolConverter"),
					source: BookTimeOffPartialDaysRootView));
			checkBox.Style = (Style)FindResource("BookTimeOffPartialDaysCheckboxStyle");
			checkBox.Visual = VisualMarker.Material;
			return checkBox;
		}

		private object FindResource(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;
			// Falls back to application resources; if the key is missing there too, the indexer
			// throws.
			return Application.Current.Resources[key];
		}
	}
}
