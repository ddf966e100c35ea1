/*
 * Builds the group header template for this page's list: each header cell is a styled StackLayout
 * holding one label bound to the group's Name. Styles are looked up first in the page's resources,
 * then in the application's, so a page entry overrides an app entry with the same key.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common.Data;
using Xamarin.Forms;
using Fenmetor.BribeTec.Common;

namespace Fenmetor.BribeTec.Client.Views
{
    public partial class ViewTimeOffView : BaseContentPage, IView<ViewTimeOffViewModel>
    {
        private DataTemplate CreateGroupHeaderTemplate()
        {
            // The lambda runs for each header cell created, so every cell gets its own label and
            // layout.
            return new DataTemplate(() =>
            {
                var nameLabel = new Label
                {
                    AutomationId = "Name",
                    Style = FindStyle("ListGroupHeaderLabel")
                };
                nameLabel.SetBinding(Label.TextProperty, nameof(ListGroupAbsenceRequest.Name));

                var groupHeader = new StackLayout
                {
                    AutomationId = "GroupHeader",
                    Style = FindStyle("ListGroupHeader")
                };
                groupHeader.Children.Add(nameLabel);

                return new ViewCell { View = groupHeader };
            });
        }

        private Style FindStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var style))
                return style as Style;

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out style))
                return style as Style;

            // A key missing from both dictionaries also yields null.
            return null;
        }
    }
}
