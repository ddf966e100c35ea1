/*
 * Chooses list templates for customer search: a filter chip template for the picker view, a header
 * selector that picks a contact or account template, and a results selector that also handles
 * empty and placeholder entries.
 */
using System;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Client.ViewModels;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data.CustomerSearch;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.CustomerPicker
{
    public partial class CustomerPickerView : BaseContentPage, IView<CustomerPickerViewModel>, IDisposableExtended, IDisposable
    {
        private DataTemplate CreateFilterChipTemplate()
        {
            return new DataTemplate(() =>
            {
                var chip = new Chip();
                chip.SetBinding(Chip.CommandParameterProperty, new Binding("."));
                // The chip's own binding context is the filter item, so the remove command is
                // reached through the root view's BindingContext, while the item itself is the
                // command parameter.
                chip.SetBinding(Chip.RemoveCommandProperty, new Binding("BindingContext.RemoveFilterCommand", source: CustomerPickerRootView));
                chip.SetBinding(Chip.TextProperty, new Binding("Value"));
                return chip;
            });
        }
    }

    public class CustomerSearchHeaderTemplateSelector : DataTemplateSelector
    {
        public DataTemplate AccountResultTemplate { get; set; }
        public DataTemplate ContactResultTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (!(item is CustomerSearchListGroup || item is CustomerSearchResult))
            {
                return null;
            }

            var customerSearchListGroup = item as CustomerSearchListGroup;
            // A group is unwrapped to its Item; a group with a null Item falls back to the group
            // itself, which matches neither result type and gets the account template.
            var customerSearchResult = customerSearchListGroup?.Item ?? item;

            var contactResult = customerSearchResult as ContactSearchResult;

            if (contactResult != null)
            {
                return ContactResultTemplate;
            }

            var accountResult = customerSearchResult as AccountSearchResult;

            if (accountResult != null)
            {
                return AccountResultTemplate;
            }

            // Any result that is not a contact, including other result subtypes, gets the account
            // template.
            return AccountResultTemplate;
        }
    }

    public class CustomerSearchResultsTemplateSelector : DataTemplateSelector
    {
        public DataTemplate AccountResultTemplate { get; set; }
        public DataTemplate ContactResultTemplate { get; set; }
        public DataTemplate EmptyResultTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item == null || !(item is CustomerSearchResult))
            {
                return EmptyResultTemplate;
            }

            var contactResult = item as ContactSearchResult;

            // Placeholder entries use the empty template even when they are contacts or accounts.
            if (contactResult != null && !contactResult.IsPlaceholder)
            {
                return ContactResultTemplate;
            }

            var accountResult = item as AccountSearchResult;

            if (accountResult != null && !accountResult.IsPlaceholder)
            {
                return AccountResultTemplate;
            }

            // Reached by placeholders and by results of any other subtype.
            return EmptyResultTemplate;
        }
    }
}
