/*
 * Builds the view for one absence request row: a disabled ViewCell holding a styled card whose
 * two-column grid shows the start date and request length on the left and an Approved or Denied
 * badge on the right. Styles, colors, converters and fonts are looked up by key through
 * FindResource. FindResource searches the parentValues elements first, then the application
 * resources, and throws if neither has the key. parentValues must be set before LoadDataTemplate
 * runs, because the lookup iterates it. Every data value is bound by path to the row's binding
 * context, so one layout serves any item.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Fenmetor.BribeTec.Common;

namespace Fenmetor.BribeTec.Client.Views
{
	public partial class ViewTimeOffView : BaseContentPage, IView<ViewTimeOffViewModel>
	{
		private sealed partial class AbsenceRequestCellTemplate
		{
			/// <summary>
			/// Ordered list of resource scopes; the first VisualElement whose Resources contain a
			/// key wins, and entries that are not VisualElements are skipped.
			/// </summary>
			internal object[] parentValues;

			internal object LoadDataTemplate()
			{
				var cell = new ViewCell();
				// Disabled, so the row is display-only and does not behave as an enabled,
				// interactive cell.
				cell.IsEnabled = false;

				var container = new StackLayout();
				// Each lookup result is cast directly, so a key that resolves to a value of
				// another type throws InvalidCastException while the cell is being built.
				container.Style = (Xamarin.Forms.Style)this.FindResource("ListItemContainer");

				var card = new Frame();
				card.CornerRadius = 4f;
				card.Style = (Xamarin.Forms.Style)this.FindResource("CardStyle");

				var grid = new Grid();
				grid.BackgroundColor = Color.Transparent;
				grid.Style = (Xamarin.Forms.Style)this.FindResource("ListItem");

				// Two equal 50* rows split the height evenly between the date line and the length
				// line.
				grid.RowDefinitions.Add(new RowDefinition() {
					Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString(@"50*"),
				});

				grid.RowDefinitions.Add(new RowDefinition() {
					Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString(@"50*"),
				});

				// The star column takes whatever width the Auto column, sized to the badge, leaves
				// over.
				grid.ColumnDefinitions.Add(new ColumnDefinition() {
					Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString(@"*"),
				});

				grid.ColumnDefinitions.Add(new ColumnDefinition() {
					Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString(@"Auto"),
				});

				var absenceRequestStartDate = new Label();
				Grid.SetRow(absenceRequestStartDate, 0);
				Grid.SetColumn(absenceRequestStartDate, 0);
				absenceRequestStartDate.AutomationId = "AbsenceRequestStartDate";
				absenceRequestStartDate.Style = (Xamarin.Forms.Style)this.FindResource("ListItemMainTextStyle");
				// The converter receives DateWithDayName as its parameter, so the date's text
				// format depends on how that converter reads it.
				absenceRequestStartDate.SetBinding(Label.TextProperty, new Binding(@"StartDate",
					converter: (IValueConverter)this.FindResource("DateTimeFormatConverter"),
					converterParameter: DateTimeFormats.DateWithDayName));
				grid.Children.Add(absenceRequestStartDate);

				var absenceRequestReason = new Label();
				Grid.SetRow(absenceRequestReason, 1);
				Grid.SetColumn(absenceRequestReason, 0);
				absenceRequestReason.AutomationId = "AbsenceRequestReason";
				absenceRequestReason.Style = (Xamarin.Forms.Style)this.FindResource("ListItemSubTextStyle");
				absenceRequestReason.SetBinding(Label.TextProperty, new Binding(@"AbsenceRequestLength"));
				grid.Children.Add(absenceRequestReason);

				var approvedBadgeFrame = new Frame();
				Grid.SetRow(approvedBadgeFrame, 0);
				// The badge spans both rows so it is centred against both text lines.
				Grid.SetRowSpan(approvedBadgeFrame, 2);
				Grid.SetColumn(approvedBadgeFrame, 1);
				approvedBadgeFrame.Padding = new Thickness(8.0, 4.0);
				approvedBadgeFrame.AutomationId = "ApprovedBadge";
				approvedBadgeFrame.BackgroundColor = (Xamarin.Forms.Color)this.FindResource("SubTextColor");
				approvedBadgeFrame.CornerRadius = 4f;
				approvedBadgeFrame.HasShadow = false;
				approvedBadgeFrame.HorizontalOptions = LayoutOptions.End;
				// Both badges share the same cell; the converter, given Status and the parameter
				// "Approved" or "Denied", decides whether each one is visible.
				approvedBadgeFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding(@"Status",
					converter: (IValueConverter)this.FindResource("absenceRequestStatusVisibilityConverter"),
					converterParameter: "Approved"));
				approvedBadgeFrame.VerticalOptions = LayoutOptions.Center;

				var absenceStatusLabel = new Label();
				absenceStatusLabel.AutomationId = "AbsenceRequestStatus";
				absenceStatusLabel.FontAttributes = FontAttributes.Bold;
				absenceStatusLabel.FontFamily = (string)this.FindResource("CatamaranBold");
				absenceStatusLabel.FontSize = 12;
				// The translation is resolved once, with a null service provider, and stored as a
				// plain string. It is not re-evaluated later.
				absenceStatusLabel.Text = (string)((IMarkupExtension)new TranslateExtension { Text = "LblApproved" }).ProvideValue((System.IServiceProvider)null);
				absenceStatusLabel.TextColor = Color.White;
				approvedBadgeFrame.Content = absenceStatusLabel;
				grid.Children.Add(approvedBadgeFrame);

				var deniedBadgeFrame = new Frame();
				Grid.SetRow(deniedBadgeFrame, 0);
				Grid.SetRowSpan(deniedBadgeFrame, 2);
				Grid.SetColumn(deniedBadgeFrame, 1);
				deniedBadgeFrame.Padding = new Thickness(8.0, 4.0);
				deniedBadgeFrame.AutomationId = "DeniedBadge";
				deniedBadgeFrame.BackgroundColor = (Xamarin.Forms.Color)this.FindResource("SubTextColor");
				deniedBadgeFrame.CornerRadius = 4f;
				deniedBadgeFrame.HasShadow = false;
				deniedBadgeFrame.HorizontalOptions = LayoutOptions.End;
				deniedBadgeFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding(@"Status",
					converter: (IValueConverter)this.FindResource("absenceRequestStatusVisibilityConverter"),
					converterParameter: "Denied"));
				deniedBadgeFrame.VerticalOptions = LayoutOptions.Center;

				var absenceStatusDeniedLabel = new Label();
				// This label has the same AutomationId as the approved label, so UI tests tell the
				// two apart by the ApprovedBadge and DeniedBadge ids on their frames.
				absenceStatusDeniedLabel.AutomationId = "AbsenceRequestStatus";
				absenceStatusDeniedLabel.FontAttributes = FontAttributes.Bold;
				absenceStatusDeniedLabel.FontFamily = (string)this.FindResource("CatamaranBold");
				absenceStatusDeniedLabel.FontSize = 12;
				absenceStatusDeniedLabel.Text = (string)((IMarkupExtension)new TranslateExtension { Text = "LblDenied" }).ProvideValue((System.IServiceProvider)null);
				absenceStatusDeniedLabel.TextColor = Color.White;
				deniedBadgeFrame.Content = absenceStatusDeniedLabel;
				grid.Children.Add(deniedBadgeFrame);

				// Nesting order is grid in card, card in container, container as the cell's view.
				card.Content = grid;
				container.Children.Add(card);
				cell.View = container;
				return cell;
			}

			private object FindResource(string key)
			{
				// Example: if "CardStyle" exists both in the first parent and in the application
				// resources, the parent's value is returned and the application is never
				// consulted.
				foreach (var parent in parentValues)
				{
					var element = parent as VisualElement;
					if (element != null && element.Resources != null && element.Resources.TryGetValue(key, out var value))
						return value;
				}

				if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
					return appValue;

				// Reached only when no parent and no application dictionary holds the key,
				// including when Application.Current is null.
				throw new KeyNotFoundException($"StaticResource not found for key {key}");
			}
		}
	}
}
