/*
 * Builds, in code, the item template for the job role picker on the add/edit contact page, and
 * gives that page empty Invalidate implementations for both of its view models. Each item cell is
 * a white grid with the role's Description on the left and a check icon on the right. The icon's
 * visibility is bound to the root view's SelectedJobRole. FindResource supplies fonts, colours and
 * the converter, looking in the page's resources first and then the application's.
 */
using System.ComponentModel;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Core.ViewModels.AddOrEditContact;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views
{
    [XamlFilePath("Views\\AddOrEditContact\\AddEditContactView.xaml")]
    public partial class AddEditContactView : BaseContentPage,
        IView<AddContactViewModel>,
        IView<EditContactViewModel>
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IView<AddContactViewModel>.Invalidate() { }
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IView<EditContactViewModel>.Invalidate(){ }

        /// <summary>
        /// The DataTemplate calls the factory below to build a new cell for each picker item.
        /// </summary>
        private DataTemplate CreateJobRolePickerItemTemplate()
        {
            return new DataTemplate(CreateJobRolePickerItemViewCell);
        }

        private object CreateJobRolePickerItemViewCell()
        {
            var cell = new ViewCellTransparent();
            // A StyleId that is already set is kept.
            if (cell.StyleId == null)
                cell.StyleId = "JobRolePickerItemViewCell";

            var grid = new Grid
            {
                Margin = new Thickness(0, 2, 0, 0),
                Padding = new Thickness(7),
                BackgroundColor = Color.White,
                ColumnSpacing = 16,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            // The star column takes whatever width the icon leaves, so long role names are
            // truncated at the tail instead of pushing the icon out.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var roleName = new Label
            {
                AutomationId = "RoleName",
                FontFamily = (string)FindResource("CatamaranSemiBold"),
                FontSize = 16,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = (Color)FindResource("MainTextColor"),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(roleName, 0);
            roleName.SetBinding(Label.TextProperty, new Binding("Description"));
            grid.Children.Add(roleName);

            var roleIcon = new FontIcon
            {
                AutomationId = "RoleIcon",
                FontSize = 16,
                HorizontalOptions = LayoutOptions.End,
                InputTransparent = true,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(roleIcon, 1);
            roleIcon.SetValue(FontIcon.IconProperty, "th-check-square");
            // The item is not known when the template builds the cell, so the cell itself goes to
            // the converter as its parameter, next to the root view's SelectedJobRole.
            roleIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding
            {
                Path = "BindingContext.SelectedJobRole",
                Source = this.FindByName<object>("AddContactRootView"),
                Converter = (IValueConverter)FindResource("SelectedItemComparisonConverter"),
                ConverterParameter = cell
            });
            // A dynamic resource re-colours the icon if the "Primary" resource is later replaced.
            roleIcon.SetDynamicResource(Label.TextColorProperty, "Primary");
            grid.Children.Add(roleIcon);

            cell.View = grid;
            return cell;
        }

        /// <summary>
        /// Returns null when the key is in neither the page's nor the application's resources.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
