/*
 * Builds the list-row visual for one team member in code: a card holding a grid with a status
 * color bar, a round photo, the name, the status text, an optional data-error line and a return
 * date. LoadDataTemplate creates the whole view tree fresh on each call. It binds each part to
 * properties of the row's binding context: Status, EmployeeDetails, DataError and ReturnDate.
 * Every style, converter and color comes from FindResource, which searches the elements in
 * parentValues, then the application resources, and throws when a key is missing.
 */
using Autofac;
using Fenmetor.BribeTec.Client.Core.Services.Interfaces;
using Fenmetor.BribeTec.Client.Core.Services;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Services.Interfaces;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Diagnostics;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Fenmetor.BribeTec.Common.Model;
using System.Diagnostics.CodeAnalysis;
using Rg.Plugins.Popup.Extensions;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Common.Util.FormatSource;

namespace Fenmetor.BribeTec.Client.Views
{
	[XamlFilePath("Views\\TeamStatusView.xaml")]
	public partial class TeamStatusView : BaseContentPage, IView<BribeTec.Client.Core.ViewModels.TeamStatusViewModel>, IDisposableExtended, IDisposable
	{
		public TeamStatusView()
		{
			InitializeComponent();
		}

		private sealed partial class TeamStatusItemTemplate
		{
			internal object LoadDataTemplate()
			{
				// The cell is disabled and the container is input-transparent, so the row cannot
				// be selected and its views do not take touches.
				var cell = new ViewCell
				{
					IsEnabled = false
				};

				var container = new StackLayout
				{
					InputTransparent = true,
					Style = (Style)FindResource("ListItemContainer")
				};

				var card = new Frame
				{
					CornerRadius = 4f,
					Style = (Style)FindResource("CardStyle")
				};

				var grid = new Grid
				{
					Padding = new Thickness(8),
					BackgroundColor = Color.Transparent,
					Style = (Style)FindResource("ListItem")
				};
				// Row heights are star-weighted 50:40:40, so of 130 shares the first row gets 50,
				// about 38% of the height. The columns are, in order: auto for the color bar, a
				// fixed 50 for the photo, then the rest split 40:50 between the text column and
				// the return-date column.
				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Star) });
				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Star) });
				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Star) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Star) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });

				var statusColor = new Frame
				{
					Padding = new Thickness(0),
					AutomationId = "EmployeeStatusColor",
					CornerRadius = 4f,
					HasShadow = false,
					HorizontalOptions = LayoutOptions.Start,
					VerticalOptions = LayoutOptions.FillAndExpand,
					WidthRequest = 8d
				};
				// The color bar spans all three rows of column 0. WidthRequest 8 with Start
				// alignment keeps it a thin strip, and its color follows Status through the
				// converter.
				Grid.SetRow(statusColor, 0);
				Grid.SetRowSpan(statusColor, 3);
				Grid.SetColumn(statusColor, 0);
				statusColor.SetBinding(VisualElement.BackgroundColorProperty,
					new Binding("Status", converter: (IValueConverter)FindResource("EmployeeStatusToColorConverter")));
				grid.Children.Add(statusColor);

				// The photo spans all rows, and its diameter of 50 matches the fixed 50-unit width
				// of column 1.
				var photo = new CircleImage();
				Grid.SetRow(photo, 0);
				Grid.SetRowSpan(photo, 3);
				Grid.SetColumn(photo, 1);
				photo.SetValue(CircleImage.BorderColorProperty, Color.White);
				photo.SetValue(CircleImage.BorderWidthProperty, 2d);
				photo.SetValue(CircleImage.CircleDiameterProperty, 50d);
				photo.SetBinding(CircleImage.ImageSourceProperty,
					new Binding("EmployeeDetails.Image", converter: (IValueConverter)FindResource("UrlToImageSourceConverter")));
				grid.Children.Add(photo);

				var nameLabel = new Label
				{
					AutomationId = "EmployeeName"
				};
				Grid.SetRow(nameLabel, 0);
				Grid.SetColumn(nameLabel, 2);
				nameLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemMainTextStyle");
				nameLabel.SetBinding(Label.TextProperty, new Binding("EmployeeDetails.Name"));
				grid.Children.Add(nameLabel);

				var statusLabel = new Label
				{
					AutomationId = "EmployeeStatus"
				};
				Grid.SetRow(statusLabel, 1);
				Grid.SetColumn(statusLabel, 2);
				statusLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemSubTextStyle");
				statusLabel.SetBinding(Label.TextProperty,
					new Binding("Status", converter: (IValueConverter)FindResource("EmployeeStatusToTextConverter")));
				grid.Children.Add(statusLabel);

				var dataErrorLabel = new Label
				{
					AutomationId = "DataError"
				};
				Grid.SetRow(dataErrorLabel, 2);
				Grid.SetColumn(dataErrorLabel, 2);
				// DataError is bound twice: visibility goes through ObjectToBoolConverter, and the
				// text is wrapped in parentheses, so a DataError of "timeout" shows as
				// "(timeout)".
				dataErrorLabel.SetBinding(VisualElement.IsVisibleProperty,
					new Binding("DataError", converter: (IValueConverter)FindResource("ObjectToBoolConverter")));
				dataErrorLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemSubTextStyle");
				dataErrorLabel.SetBinding(Label.TextProperty, new Binding("DataError", stringFormat: "({0})"));
				grid.Children.Add(dataErrorLabel);

				var returnDateTitle = new Label
				{
					Margin = new Thickness(0, 0, 8, 0),
					AutomationId = "LblReturnDate",
					FontSize = 12d,
					HorizontalOptions = LayoutOptions.End
				};
				Grid.SetRow(returnDateTitle, 0);
				Grid.SetColumn(returnDateTitle, 3);
				// The title is translated once by calling ProvideValue with a null service
				// provider and is assigned, not bound, so later changes to the translation source
				// do not update it.
				returnDateTitle.Text = (string)((IMarkupExtension)new TranslateExtension { Text = "LblReturnDate" }).ProvideValue(null);
				returnDateTitle.TextColor = (Color)FindResource("SubTextColor");
				returnDateTitle.VerticalOptions = LayoutOptions.End;
				grid.Children.Add(returnDateTitle);

				var returnDatePanel = new StackLayout
				{
					Margin = new Thickness(0, 0, 8, 0),
					HorizontalOptions = LayoutOptions.End,
					Orientation = StackOrientation.Horizontal,
					VerticalOptions = LayoutOptions.Start
				};
				// The panel sits under the title, spanning rows 1 and 2 of column 3. The date
				// inside is formatted by DateTimeFormatConverter with the DateWithDayName
				// parameter.
				Grid.SetRow(returnDatePanel, 1);
				Grid.SetRowSpan(returnDatePanel, 2);
				Grid.SetColumn(returnDatePanel, 3);

				var returnDateLabel = new Label
				{
					AutomationId = "ReturnDate",
					FontSize = 12d,
					HorizontalOptions = LayoutOptions.Start,
					HorizontalTextAlignment = TextAlignment.End
				};
				returnDateLabel.SetBinding(Label.TextProperty,
					new Binding("ReturnDate",
						converter: (IValueConverter)FindResource("DateTimeFormatConverter"),
						converterParameter: DateTimeFormats.DateWithDayName));
				returnDateLabel.TextColor = (Color)FindResource("MainTextColor");
				returnDateLabel.VerticalOptions = LayoutOptions.Start;
				returnDatePanel.Children.Add(returnDateLabel);
				grid.Children.Add(returnDatePanel);

				// The pieces nest in this order: grid into card, card into container, container as
				// the cell's view.
				card.Content = grid;
				container.Children.Add(card);
				cell.View = container;
				return cell;
			}

			private object FindResource(string key)
			{
				// Entries are checked in sequence, and the first VisualElement whose Resources
				// hold the key wins over later entries and over application resources. Entries
				// that are not VisualElements, or whose Resources are null, are skipped.
				if (parentValues != null)
				{
					foreach (var parent in parentValues)
					{
						if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
						{
							return value;
						}
					}
				}

				if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var applicationValue))
				{
					return applicationValue;
				}

				// This is reached when no parent has the key and either there is no current
				// application or it lacks the key too. Callers cast the result directly, so a
				// resource of the wrong type also fails, with an invalid cast.
				throw new KeyNotFoundException($"StaticResource not found for key {key}");
			}
		}
	}
}
