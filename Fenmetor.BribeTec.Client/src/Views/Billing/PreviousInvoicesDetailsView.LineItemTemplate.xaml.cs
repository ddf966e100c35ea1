/*
 * Builds the data template that renders one invoice line item in the previous-invoices details
 * list, as a grid with a selection checkbox icon, a title, a date and amount row, and a
 * credit-history info icon. Each item's bindings resolve against the line item itself, while both
 * tap commands come from the page's view model, reached through PreviousInvoicesDetailsRootView.
 * The template's factory delegate runs once per realized cell, so each cell gets its own controls
 * and gesture recognizers.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.Billing;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Client.Views.Pages;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Billing
{	
	public partial class PreviousInvoicesDetailsView : BaseContentPage, Common.IView<PreviousInvoicesDetailsViewModel>
	{
		private DataTemplate CreateLineItemTemplate ()
		{
			return new DataTemplate (() =>
			{
				// Three columns: the auto-width column holds the selection icon, the star column
				// takes the remaining width for text, and the fixed 20-unit column holds the
				// credit-history icon.
				var rootGrid = new Grid
				{
					Padding = new Thickness (32, 12, 16, 12),
					BackgroundColor = Color.White,
					ColumnSpacing = 16,
					RowSpacing = 0
				};

				var selectTap = new TapGestureRecognizer ();
				// The cell's BindingContext is the line item, so the command is read from the root
				// view's BindingContext, which is the page view model.
				selectTap.SetBinding (TapGestureRecognizer.CommandProperty, new Binding ("BindingContext.SelectLineItemCommand", source: PreviousInvoicesDetailsRootView));
				// The "." path passes the bound line item itself as the command parameter.
				selectTap.SetBinding (TapGestureRecognizer.CommandParameterProperty, new Binding ("."));
				rootGrid.GestureRecognizers.Add (selectTap);

				rootGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });
				rootGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
				rootGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (20) });
				rootGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
				rootGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
				rootGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });

				// The icon is input-transparent so taps on it reach the row-level select
				// recognizer.
				var selectionIcon = new FontIcon
				{
					FontSize = 20,
					InputTransparent = true,
					TextColor = (Color)FindResource ("SubTextColor"),
					VerticalOptions = LayoutOptions.Center
				};
				selectionIcon.SetValue (FontIcon.IconProperty, "th-square");
				Grid.SetRow (selectionIcon, 0);
				// Spanning rows 0 and 1 centers the icon beside both the title and the details
				// line.
				Grid.SetRowSpan (selectionIcon, 2);
				Grid.SetColumn (selectionIcon, 0);

				// While IsSelected matches, the setters swap the glyph to the checked square and
				// recolor it; when it no longer matches, the base glyph and sub-text color return.
				var selectedTrigger = new DataTrigger (typeof (FontIcon))
				{
					Binding = new Binding ("IsSelected"),
					Value = "True"
				};
				selectedTrigger.Setters.Add (new Setter { Property = FontIcon.IconProperty, Value = "th-check-square" });
				selectedTrigger.Setters.Add (new Setter { Property = Label.TextColorProperty, Value = FindResource ("Primary") });
				selectionIcon.Triggers.Add (selectedTrigger);
				rootGrid.Children.Add (selectionIcon);

				var titleLabel = new Label
				{
					AutomationId = "RecurringItemTitle",
					FontFamily = (string)FindResource ("CatamaranSemiBold"),
					FontSize = 14,
					LineBreakMode = LineBreakMode.TailTruncation,
					TextColor = (Color)FindResource ("MainTextColor")
				};
				titleLabel.SetBinding (Label.TextProperty, new Binding ("Title"));
				Grid.SetRow (titleLabel, 0);
				Grid.SetColumn (titleLabel, 1);
				rootGrid.Children.Add (titleLabel);

				// The nested grid lets the date wrap in its star column while the auto-width
				// amount stays right-aligned on the same row.
				var detailsGrid = new Grid ();
				Grid.SetRow (detailsGrid, 1);
				Grid.SetColumn (detailsGrid, 1);
				detailsGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
				detailsGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });
				detailsGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });

				var dateLabel = new Label
				{
					AutomationId = "RecurringItemDateDescription",
					FontFamily = (string)FindResource ("CatamaranMedium"),
					FontSize = 13,
					HorizontalOptions = LayoutOptions.Start,
					LineBreakMode = LineBreakMode.WordWrap,
					TextColor = (Color)FindResource ("SubTextColor"),
					VerticalOptions = LayoutOptions.Start
				};
				dateLabel.SetBinding (Label.TextProperty, new Binding ("DateDescription"));
				Grid.SetRow (dateLabel, 0);
				Grid.SetColumn (dateLabel, 0);
				detailsGrid.Children.Add (dateLabel);

				var amountLabel = new Label
				{
					AutomationId = "RecurringItemAmount",
					FontFamily = (string)FindResource ("CatamaranMedium"),
					FontSize = 13,
					HorizontalOptions = LayoutOptions.End,
					TextColor = (Color)FindResource ("SubTextColor"),
					VerticalOptions = LayoutOptions.Start
				};
				amountLabel.SetBinding (Label.TextProperty, new Binding ("FormattedAmount"));
				Grid.SetRow (amountLabel, 0);
				Grid.SetColumn (amountLabel, 1);
				detailsGrid.Children.Add (amountLabel);

				rootGrid.Children.Add (detailsGrid);

				// Unlike the selection icon, this icon takes input so its own tap recognizer can
				// open the credit history.
				var creditHistoryIcon = new FontIcon
				{
					AutomationId = "CreditHistoryIcon",
					FontSize = 20,
					HorizontalOptions = LayoutOptions.Center,
					InputTransparent = false,
					TextColor = (Color)FindResource ("Primary"),
					VerticalOptions = LayoutOptions.Center
				};
				creditHistoryIcon.SetValue (FontIcon.IconProperty, "thl-info-1");
				// When hidden, the icon cannot be tapped, so credit history is only reachable for
				// items previously credited or with a credit in progress.
				creditHistoryIcon.SetBinding (VisualElement.IsVisibleProperty, new Binding ("IsPreviouslyCreditedOrHasCreditInProgress"));
				Grid.SetRow (creditHistoryIcon, 0);
				Grid.SetRowSpan (creditHistoryIcon, 2);
				Grid.SetColumn (creditHistoryIcon, 2);

				var creditHistoryTap = new TapGestureRecognizer ();
				// Resolved against the page view model like the select command, with the line item
				// as parameter.
				creditHistoryTap.SetBinding (TapGestureRecognizer.CommandProperty, new Binding ("BindingContext.ShowCreditHistoryCommand", source: PreviousInvoicesDetailsRootView));
				creditHistoryTap.SetBinding (TapGestureRecognizer.CommandParameterProperty, new Binding ("."));
				creditHistoryIcon.GestureRecognizers.Add (creditHistoryTap);
				rootGrid.Children.Add (creditHistoryIcon);

				return rootGrid;
			});
		}
	}
}
