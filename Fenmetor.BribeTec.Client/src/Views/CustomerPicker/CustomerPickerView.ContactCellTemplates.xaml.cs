/*
 * Builds, in code, the row cells for the customer picker's contact result templates, wiring each
 * row to the page's selection command and to a shared separator style. The template classes call
 * CreateContactCell with the parentValues they hold. The factory then uses FindByName and
 * FindStyle to reach back through those parent objects, where the first match in parentValues
 * order wins and styles fall back to application resources.
 */
using System.Linq;
using Fenmetor.BribeTec.Client.ViewModels;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Fenmetor.BribeTec.Client.Views.CustomerPicker
{
    public partial class CustomerPickerView : BaseContentPage, IView<CustomerPickerViewModel>, IDisposableExtended, System.IDisposable
    {
        /// <summary>
        /// The element with this name is found through the parents' name scopes, and its
        /// BindingContext supplies ItemSelectedCommand to each row.
        /// </summary>
        private const string RootViewName = "CustomerPickerRootView";
        private const string SeparatorStyleKey = "Separator";

        private static ViewCell CreateContactCell(object[] parentValues, Thickness? padding)
        {
            var cell = new ViewCell();
            // A fresh name scope per cell keeps names declared inside a row from clashing with the
            // page's scope or with other rows.
            NameScope.SetNameScope(cell, new NameScope());
            cell.Height = 62;

            var layout = new StackLayout
            {
                BackgroundColor = Color.White,
                Spacing = 0
            };

            var contact = new ContactResultTemplate();
            contact.SetBinding(ContactResultTemplate.NameProperty, new Binding("ContactFullName"));
            // With a null padding the contact template keeps whatever padding it already has.
            if (padding.HasValue)
            {
                contact.SetValue(Layout.PaddingProperty, padding.Value);
            }
            contact.SetBinding(ContactResultTemplate.EmailProperty, new Binding("ContactEmails"));
            contact.SetBinding(ContactResultTemplate.IsPrimaryContactProperty, new Binding("IsPrimaryContact"));
            // Name, emails and primary flag bind to the row's item, but the command path starts at
            // the named root element, so it reaches the page's view model instead.
            contact.SetBinding(ContactResultTemplate.ItemSelectedCommandProperty,
                new Binding("BindingContext.ItemSelectedCommand", source: FindByName(parentValues, RootViewName)));
            layout.Children.Add(contact);

            var separator = new BoxView
            {
                Style = FindStyle(parentValues, SeparatorStyleKey)
            };
            layout.Children.Add(separator);

            cell.View = layout;
            return cell;
        }

        /// <summary>
        /// Returns the first match found in the name scopes of the bindable parents, or null when
        /// there are no parents or no scope holds the name.
        /// </summary>
        private static object FindByName(object[] parentValues, string name)
        {
            if (parentValues == null)
            {
                return null;
            }

            foreach (var bindable in parentValues.OfType<BindableObject>())
            {
                var found = NameScope.GetNameScope(bindable)?.FindByName(name);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        private static Style FindStyle(object[] parentValues, string key)
        {
            if (parentValues != null)
            {
                foreach (var element in parentValues.OfType<VisualElement>())
                {
                    // The first visual parent holding the key decides; if its value is not a
                    // Style, null is returned without checking further parents.
                    if (element.Resources != null && element.Resources.TryGetValue(key, out var value))
                    {
                        return value as Style;
                    }
                }
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
            {
                return appValue as Style;
            }

            return null;
        }

        private sealed partial class ContactResultsTemplate
        {
            internal object LoadDataTemplate()
            {
                // Primary results are indented 20 units on the left, while secondary results pass
                // no padding.
                return CreateContactCell(parentValues, new Thickness(20, 0, 0, 0));
            }
        }

        private sealed class SecondaryContactResultsTemplate
        {
            internal object[] parentValues;
            internal CustomerPickerView root;

            internal object LoadDataTemplate()
            {
                return CreateContactCell(parentValues, null);
            }
        }

        private sealed partial class ResultItemTemplate
        {
            internal object[] parentValues;
            internal CustomerPickerView root;
        }
    }
}
