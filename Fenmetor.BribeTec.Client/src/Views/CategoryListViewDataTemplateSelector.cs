/*
 * Chooses a template for each list item so that every category group except the one named
 * "FirstGroup" shows a separator.
 */
using Xamarin.Forms;
using Fenmetor.BribeTec.Common.Data;

namespace Fenmetor.BribeTec.Client.Views
{
    public class CategoryListViewDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate EmptyTemplate { get; set; }
        public DataTemplate SeparatorTemplate { get; set; }

        protected override Xamarin.Forms.DataTemplate OnSelectTemplate(object item, Xamarin.Forms.BindableObject container)
        {
            // For example, a group named "Tools" gets SeparatorTemplate, while "FirstGroup" and
            // any item that is not a group get EmptyTemplate.
            return item is ListGroup<NavigationCategory> category ? (category.Name == "FirstGroup" ? EmptyTemplate : SeparatorTemplate) : EmptyTemplate;
        }
    }
}
