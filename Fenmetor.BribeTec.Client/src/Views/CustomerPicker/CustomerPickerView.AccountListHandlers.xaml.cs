using Fenmetor.BribeTec.Client.Services.UI;
using Fenmetor.BribeTec.Client.Views.Pages;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Client.ViewModels;
using ContactInfoPage = Fenmetor.BribeTec.Contacts.Views.Pickers.ContactInfoPage;

namespace Fenmetor.BribeTec.Client.Views.CustomerPicker
{
    /// <summary>
    /// Implements the <see cref="BaseContentPage" />
    /// Implements the <see cref="Fenmetor.BribeTec.Common.IView{Fenmetor.BribeTec.Client.ViewModels.CustomerPickerViewModel}" />
    /// </summary>
    /// <seealso cref="BaseContentPage" />
    /// <seealso cref="Fenmetor.BribeTec.Common.IView{Fenmetor.BribeTec.Client.ViewModels.CustomerPickerViewModel}" />
    [XamlFilePath("Views\\CustomerPicker\\CustomerPickerView.xaml")]
    public partial class CustomerPickerView : BaseContentPage, IView<CustomerPickerViewModel>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomerPickerView" /> class.
        /// </summary>
        public CustomerPickerView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the cell that hosts a contact result.
        /// </summary>
        /// <returns>
        /// The contact result cell.
        /// </returns>
        private ViewCell CreateContactResultCell()
        {
            var grid = new Grid();
            grid.Children.Add(new ContactResultTemplate());

            // A height of 1 is the explicit row height for this contact cell.
            return new ViewCell
            {
                Height = 1,
                View = grid
            };
        }

        /// <summary>
        /// Builds the cell that hosts an account result followed by a separator.
        /// </summary>
        /// <param name="indented">
        /// Whether the account result is indented from the left edge.
        /// </param>
        /// <returns>
        /// The account result cell.
        /// </returns>
        private ViewCell CreateAccountResultCell(bool indented)
        {
            var accountResult = new AccountResultTemplate();
            accountResult.SetBinding(AccountResultTemplate.NameProperty, "AccountName");
            if (indented)
            {
                // The indent is a fixed 20-unit left inset, so indented and plain account rows
                // share the same cell height.
                accountResult.Padding = new Thickness(20, 0, 0, 0);
            }
            accountResult.SetBinding(AccountResultTemplate.EmailProperty, "AccountEmails");
            accountResult.SetBinding(
                AccountResultTemplate.ItemSelectedCommandProperty,
                new Binding("BindingContext.ItemSelectedCommand", source: CustomerPickerRootView));

            var separator = new BoxView
            {
                Style = FindResource("Separator") as Style
            };

            var layout = new StackLayout
            {
                BackgroundColor = Color.White,
                Spacing = 0
            };
            layout.Children.Add(accountResult);
            layout.Children.Add(separator);

            // 62 is the fixed row height covering both the account result and its separator.
            return new ViewCell
            {
                Height = 62,
                View = layout
            };
        }

        /// <summary>
        /// Looks up a resource on the page, then on the application.
        /// </summary>
        /// <param name="key">
        /// The resource key.
        /// </param>
        /// <returns>
        /// The resource, or null when it is not defined.
        /// </returns>
        private object FindResource(string key)
        {
            // Page resources are checked first, so a page-level key hides an application resource
            // with the same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
            {
                return appValue;
            }

            // A null return leaves the separator's Style unset.
            return null;
        }

        /// <summary>
        /// The list scrolling.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void ListScrolling(object sender, ItemVisibilityEventArgs e)
        {
            // The toolbar behaviour is switched off only when the first and last visible item are
            // both index 0, and switched on for every other position.
            if(e.FirstVisibleItemIndex == 0 && e.LastVisibleItemIndex == 0)
            {
                Toolbar.ToggleBehavior(false);
            }
            else { Toolbar.ToggleBehavior(true); }
        }

        /// <summary>
        /// Centers the field in parent.
        /// </summary>
        private void CenterFieldInParent()
        {
            // The list's height plus 90 is divided by the row height of one freshly built template
            // cell, giving the number of template rows that would fill the view. If the template
            // does not yield a ViewCell, the divisor is 0 and the result is infinity or NaN rather
            // than an exception. For example, a 500-high list with 62-high cells gives (500 + 90)
            // / 62, about 9.5.
            double scrollVal = (GroupedCustomersList.Height + 90) / ((GroupedCustomersList.ItemTemplate.CreateContent() as ViewCell)?.Height ?? 0);
            // When the quotient is not positive, including the NaN case, the button falls back to
            // a height of 70.
            LoadMoreBtn.HeightRequest = scrollVal > 0 ? scrollVal : 70;
            // The scroll goes to the last item in the source (the last item of the last group when
            // grouping is enabled), centred without animation.
            // LastOrDefault yields null when the source is empty.
            if (GroupedCustomersList.IsGroupingEnabled)
            {
                var lastGroup = GroupedCustomersList.ItemsSource.OfType<System.Collections.IEnumerable>().LastOrDefault();
                GroupedCustomersList.ScrollTo(lastGroup?.OfType<object>().LastOrDefault(), lastGroup, ScrollToPosition.Center, false);
            }
            else
            {
                GroupedCustomersList.ScrollTo(GroupedCustomersList.ItemsSource.OfType<object>().LastOrDefault(), ScrollToPosition.Center, false);
            }
        }

        /// <summary>
        /// The row tapped.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private async void RowTapped(object sender, ItemTappedEventArgs e)
        {
            if(e.Item is null)
                return;

            // Rows are matched to their account by Number across every group, so two accounts
            // sharing a Number resolve to the first one found. When nothing matches, selectedUnit
            // is null and the Contacts check below throws.
            var selectedUnit = (BindingContext as CustomerPickerViewModel).CustomerList.SelectMany(g=>g).FirstOrDefault(s => s.Account.Number == (e.Item as AccountResult).Number);

            // Accounts with at least one contact open the contact page; accounts with none are
            // handed straight to the view model as the chosen account.
            if(selectedUnit.Contacts.Count > 0)
            {
                await Navigation.PushAsync(new ContactInfoPage(new ContactInfoViewModel(), selectedUnit));
            }
            else
            {
                (BindingContext as CustomerPickerViewModel)?.AccountSelectedCommand.Execute(e.Item);
            }
        }

        /// <summary>
        /// The entry textchanged.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void EntryTextchanged(object sender, TextChangedEventArgs e)
        {
            // The text is only checked for null, so an empty string still reaches GetAccounts.
            if(e.NewTextValue is null)
                return;

            (BindingContext as CustomerPickerViewModel)?.GetAccounts(e.NewTextValue);

            // The load-more button is resized after each search so the list is re-centred on its
            // new contents.
            CenterFieldInParent();
        }

        /// <summary>
        /// The list tapped.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void ListTapped(object sender, ItemTappedEventArgs e)
        {
            var found = (BindingContext as CustomerPickerViewModel).CustomerList.SelectMany(g=>g).FirstOrDefault(t => t.Number == (e.Item as AccountResult).Number);
            (BindingContext as CustomerPickerViewModel).LoadContacts(found);
        }

        /// <summary>
        /// The toggle filter view.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void ToggleFilterView(object sender, EventArgs e)
        {
            CenterFieldInParent();
        }

        /// <summary>
        /// The row tapped.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void RowTapped(object sender, EventArgs e)
        {
            
        }
    }
}
