/*
 * Defines a list cell for team members entirely in code, along with refresh and dispose hooks for
 * the page. The cell has a colored status bar, a round photo and three text rows, all bound by
 * relative paths. Those paths resolve against whatever BindingContext the cell receives for its
 * item. Styles and converters come from GetStaticResource, which checks the page dictionary first
 * and then the application one.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Common.Enums;
using Fenmetor.BribeTec.Common.ExtensionMethods;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Client.Helpers;
using Fenmetor.BribeTec.Client.Helpers.AppSettings;
using Fenmetor.BribeTec.Client.I18nHelpers;
using Fenmetor.BribeTec.Client.Views.Controls;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Util.CacheManager;
using Fenmetor.BribeTec.Common.Util.FormatSource;

namespace Fenmetor.BribeTec.Client.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TeamStatusView : BaseContentPage, IView<TeamStatusViewModel>, IDisposableExtended
    {
        public TeamStatusView()
        {
            InitializeComponent();
        }

        public void Refresh()
        {
            // Passes the view model's MainScreenImagePaths to FullRefresh, so ViewModel must be
            // set before this is called.
            this.FullRefresh(ViewModel.MainScreenImagePaths);
        }

        public void Dispose()
        {
            // A view model that does not implement IDisposable is left alone, and nothing else is
            // released here.
            if (ViewModel is IDisposable vm)
                vm.Dispose();
        }

        private T GetStaticResource<T>(string key)
        {
            // A key in the page's own dictionary takes precedence over an application-wide key of
            // the same name.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;
            // The value is resolved once, so later changes to the resource do not reach the
            // control. Unlike SetDynamicResource below, a key missing from both dictionaries, or a
            // value of another type, fails at this call.
            return (T)Application.Current.Resources[key];
        }

        private ViewCell CreateTeamMemberCell()
        {
            // The disabled cell and the input-transparent container together keep taps from being
            // handled by the row or its children.
            var cell = new ViewCell { IsEnabled = false };

            var container = new StackLayout
            {
                InputTransparent = true,
                Style = GetStaticResource<Style>("ListItemContainer")
            };

            var card = new Frame
            {
                CornerRadius = 4f,
                Style = GetStaticResource<Style>("CardStyle")
            };

            var grid = new Grid
            {
                Padding = new Thickness(8),
                BackgroundColor = Color.Transparent,
                Style = GetStaticResource<Style>("ListItem")
            };
            // Star weights 50:40:40 split the card height over a total of 130. That gives the name
            // row about 38% and the status and error rows about 31% each.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Star) });
            // The two auto columns take only the width of the 8-unit bar and the 50-unit photo,
            // and the star column gets all remaining width for text.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var statusColor = new Frame
            {
                Padding = new Thickness(0),
                AutomationId = "EmployeeStatusColor",
                CornerRadius = 4f,
                HasShadow = false,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 8
            };
            Grid.SetRow(statusColor, 0);
            // Spanning all three rows lets the bar run the full card height beside the text.
            Grid.SetRowSpan(statusColor, 3);
            Grid.SetColumn(statusColor, 0);
            // The bar has no color of its own, so its color comes only from converting Status.
            statusColor.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding("Status", converter: GetStaticResource<IValueConverter>("EmployeeStatusToColorConverter")));
            grid.Children.Add(statusColor);

            var photo = new CircleImage();
            Grid.SetRow(photo, 0);
            Grid.SetRowSpan(photo, 3);
            Grid.SetColumn(photo, 1);
            photo.SetValue(CircleImage.BorderColorProperty, Color.White);
            photo.SetValue(CircleImage.BorderWidthProperty, 2d);
            photo.SetValue(CircleImage.CircleDiameterProperty, 50d);
            // The photo's source is converted from EmployeeDetails.Image.
            photo.SetBinding(CircleImage.ImageSourceProperty,
                new Binding("EmployeeDetails.Image", converter: GetStaticResource<IValueConverter>("UrlToImageSourceConverter")));
            grid.Children.Add(photo);

            var name = new Label { AutomationId = "EmployeeName" };
            Grid.SetRow(name, 0);
            Grid.SetColumn(name, 2);
            name.SetDynamicResource(VisualElement.StyleProperty, "ListItemMainTextStyle");
            name.SetBinding(Label.TextProperty, new Binding("EmployeeDetails.Name"));
            grid.Children.Add(name);

            var dataError = new Label { AutomationId = "DataError" };
            Grid.SetRow(dataError, 2);
            Grid.SetColumn(dataError, 2);
            // The label shows only when the converter turns DataError into true, so the third row
            // stays empty otherwise.
            dataError.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("DataError", converter: GetStaticResource<IValueConverter>("ObjectToBoolConverter")));
            dataError.SetDynamicResource(VisualElement.StyleProperty, "ListItemSubTextStyle");
            // The format wraps the error in parentheses, so a DataError of "timeout" is displayed
            // as "(timeout)".
            dataError.SetBinding(Label.TextProperty, new Binding("DataError", stringFormat: "({0})"));
            grid.Children.Add(dataError);

            var status = new Label { AutomationId = "EmployeeStatus" };
            Grid.SetRow(status, 1);
            Grid.SetColumn(status, 2);
            status.SetDynamicResource(VisualElement.StyleProperty, "ListItemSubTextStyle");
            // Status drives both this text and the bar color through different converters.
            status.SetBinding(Label.TextProperty,
                new Binding("Status", converter: GetStaticResource<IValueConverter>("EmployeeStatusToTextConverter")));
            grid.Children.Add(status);

            card.Content = grid;
            container.Children.Add(card);
            // The frame sits inside the input-transparent container, and that container becomes
            // the cell's whole view.
            cell.View = container;
            return cell;
        }
    }
}
