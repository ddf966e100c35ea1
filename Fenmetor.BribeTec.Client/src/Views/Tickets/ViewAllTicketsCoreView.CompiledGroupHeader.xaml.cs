/*
 * Builds a group header view in code: a grid with a colored background whose second column holds a
 * horizontal row of a truncating title label and a total label, both bound to the item. Font
 * lookups check parentValues first, then application resources.
 */
using System.Linq;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.Tickets
{
	public partial class ViewAllTicketsCoreView : ContentView
	{
		private sealed partial class bk
		{
			internal object LoadDataTemplate()
			{
				var root = new Grid
				{
					Padding = new Thickness(16d, 12d, 48d, 12d),
					ColumnSpacing = 16d
				};
				// Dynamic rather than static, so the background follows later changes to the
				// "Primary" resource.
				root.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
				root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

				var stack = new StackLayout
				{
					Orientation = StackOrientation.Horizontal
				};
				Grid.SetColumn(stack, 1);

				var title = new Label
				{
					AutomationId = "Title",
					FontFamily = (string)FindResource("CatamaranSemiBold"),
					FontSize = 16d,
					LineBreakMode = LineBreakMode.TailTruncation,
					TextColor = Color.White,
					VerticalOptions = LayoutOptions.Center
				};
				title.SetBinding(Label.TextProperty, new Binding("Title"));
				stack.Children.Add(title);

				var total = new Label
				{
					AutomationId = "Total",
					FontFamily = (string)FindResource("CatamaranSemiBold"),
					FontSize = 16d,
					TextColor = Color.White,
					VerticalOptions = LayoutOptions.Center
				};
				// A Total of 12 shows as "(12)".
				total.SetBinding(Label.TextProperty, new Binding("Total", stringFormat: "({0:D})"));
				stack.Children.Add(total);

				root.Children.Add(stack);
				return root;
			}

			private object FindResource(string key)
			{
				// A null parentValues counts as empty, entries that are not VisualElements are
				// skipped, and the first match in sequence order wins.
				foreach (var parent in (parentValues ?? new object[0]).OfType<VisualElement>())
				{
					if (parent.Resources != null && parent.Resources.TryGetValue(key, out var value))
					{
						return value;
					}
				}

				if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
				{
					return appValue;
				}

				// When no source has the key, the string cast above yields a null FontFamily.
				return null;
			}
		}
	}
}
