/*
 * Builds, in code, the row template for a recurring invoice line-item group: a four-column grid
 * holding a tappable check icon, the service name and the formatted total, each bound to the row's
 * item. Tapping the icon passes the row item to the page view model's group-selection command, and
 * the item's IsSelected value switches the icon's glyph and color.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.Billing;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Billing
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PreviousInvoicesDetailsView : Pages.BaseContentPage, IView<PreviousInvoicesDetailsViewModel>
	{
		public PreviousInvoicesDetailsView ()
		{
			InitializeComponent ();
		}

		/// <summary>
		/// Each call returns a new DataTemplate whose factory builds a fresh grid for every row it
		/// creates, so rows never share controls.
		/// </summary>
		DataTemplate LoadDataTemplate ()
		{
			return new DataTemplate (() =>
				{
					// The last, fixed 15-unit column gets no child, leaving empty space to the
					// right of the total.
					var outerGrid = new Grid
					{
						Padding = new Thickness (16, 12),
						BackgroundColor = Color.White,
						ColumnSpacing = 16,
						ColumnDefinitions =
						{
							new ColumnDefinition { Width = GridLength.Auto },
							new ColumnDefinition { Width = GridLength.Star },
							new ColumnDefinition { Width = GridLength.Auto },
							new ColumnDefinition { Width = new GridLength (15) }
						}
					};

					var selectionCheckbox = new CustomControls.FontIcon
					{
						FontSize = 20,
						Icon = "th-square",
						InputTransparent = false,
						TextColor = (Color)Application.Current.Resources["SubTextColor"],
						VerticalOptions = LayoutOptions.Center,
						Triggers = {
							new DataTrigger (typeof (CustomControls.FontIcon)) {
								// The setters apply only while the bound IsSelected matches
								// "True"; otherwise the icon keeps its unselected glyph and
								// subtext color.
								Binding = new Binding ("IsSelected"),
								Value = "True",
								Setters =
								{
									new Setter
									{
										Property = CustomControls.FontIcon.IconProperty,
										Value = "th-check-square"
									},
									new Setter
									{
										Property = Label.TextColorProperty,
										Value = (Color)Application.Current.Resources["Primary"]
									}
								}
							}
						},
						GestureRecognizers = {
							new TapGestureRecognizer {
								// The row's binding context is the item, so the command is read
								// from the BindingContext of the root element found by name. The
								// "." parameter passes the item itself.
								Command = new Binding ("BindingContext.SelectLineItemGroupCommand", source: this.FindByName<Element> ("PreviousInvoicesDetailsRootView")),
								CommandParameter = new Binding ("."),
								NumberOfTapsRequired = 1
							}
						}
					};

					Grid.SetColumn (selectionCheckbox, 0);

					var recurringServiceNameLabel = new Label
					{
						AutomationId = "RecurringServiceName",
						FontSize = 16,
						FontFamily = (string)Application.Current.Resources["CatamaranSemiBold"],
						LineBreakMode = LineBreakMode.TailTruncation,
						TextColor = (Color)Application.Current.Resources["MainTextColor"],
						VerticalOptions = LayoutOptions.Center
					};

					// Column 1 is the star column, so the name takes the width left after the icon
					// and total, and long names are tail-truncated.
					Grid.SetColumn (recurringServiceNameLabel, 1);
					recurringServiceNameLabel.SetBinding (Label.TextProperty, "ServiceName");

					var recurringTotalChargeLabel = new Label
					{
						AutomationId = "RecurringTotalAmount",
						FontSize = 16,
						FontFamily = (string)Application.Current.Resources["CatamaranSemiBold"],
						HorizontalOptions = LayoutOptions.StartAndExpand,
						TextColor = (Color)Application.Current.Resources["MainTextColor"],
						VerticalOptions = LayoutOptions.Center
					};

					// The total sits in an Auto column, which sizes to the width of the formatted
					// amount.
					Grid.SetColumn (recurringTotalChargeLabel, 2);
					recurringTotalChargeLabel.SetBinding (Label.TextProperty, "FormattedTotalAmount");

					outerGrid.Children.Add (selectionCheckbox);
					outerGrid.Children.Add (recurringServiceNameLabel);
					outerGrid.Children.Add (recurringTotalChargeLabel);

					return outerGrid;
				});
		}
	}
}
