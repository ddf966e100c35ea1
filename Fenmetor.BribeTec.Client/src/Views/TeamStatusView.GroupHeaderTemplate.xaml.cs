/*
 * Builds the list group-header cell for TeamStatusView in code and chooses item templates by day
 * type. The header is a label bound to the group's Name inside a styled stack layout, wrapped in a
 * ViewCell. Styles are looked up in the page's resources first, then the application's.
 */
using Fenmetor.BribeTec.Client.Converters;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views
{
    public partial class TeamStatusView : BaseContentPage, IView<TeamStatusViewModel>
    {
        private DataTemplate CreateGroupHeaderTemplate()
        {
            // The factory runs once per header cell, so each group gets its own label and layout.
            return new DataTemplate(() =>
            {
                var nameLabel = new Label
                {
                    AutomationId = "Name",
                    Style = FindStyle("ListGroupHeaderLabel")
                };
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));

                var headerLayout = new StackLayout
                {
                    AutomationId = "GroupHeader",
                    Style = FindStyle("ListGroupHeader")
                };
                headerLayout.Children.Add(nameLabel);

                return new ViewCell { View = headerLayout };
            });
        }

        private Style FindStyle(string key)
        {
            // A page entry that exists but is not a Style yields null instead of falling through
            // to application resources.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value as Style;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value as Style;
            }

            // Null leaves the element with its default styling.
            return null;
        }
    }

    public class UnitTypeTemplateSelector : DataTemplateSelector
    {
        public DataTemplate Hourly { get; set; }

        public DataTemplate Daily { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Any other item, including null, gets Daily.
            return item is HourlyAbsenceRequestDay ? Hourly : Daily;
        }
    }
}
