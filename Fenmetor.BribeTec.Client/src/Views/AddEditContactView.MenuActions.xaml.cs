/*
 * Builds this page's menu with a cancel action, plus a delete-contact action when IsLocalOperator
 * holds. The menu is rebuilt whenever the binding context changes or the bound view model reports
 * a change to IsSourceConnected or IsLocalOperator. Changing the binding context hooks the view
 * model's PropertyChanged so that later updates reach the menu logic. The page also toggles the
 * email control, clears email-table selections and opens an upload statistics page resolved from
 * the container.
 */
namespace Fenmetor.BribeTec.Client.Views
{
    using Autofac;
    using Fenmetor.BribeTec.Client.Core;
    using Fenmetor.BribeTec.Client.Core.ViewModels;
    using Fenmetor.BribeTec.Client.Core.ViewModels.AddOrEditContact;
    using Fenmetor.BribeTec.Client.Resources;
    using Fenmetor.BribeTec.Client.Views.Extensions;
    using Fenmetor.BribeTec.Client.Views.Pages;
    using Fenmetor.BribeTec.Common;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class AddEditContactView : BaseContentPage, IView<AddContactViewModel>,IView<EditContactViewModel>
    {
        public AddEditContactView()
        {
            // Any exception from building the page or its menu is logged and swallowed, so a page
            // is still returned, possibly without menu actions.
            try
            {
                InitializeComponent();
                Icon = Locator.AddContactIcon;
                BindingContextChanged += AddEditContactView_BindingContextChanged;
                var options = new List<MenuActionItem>()
                {
                    MenuActionItem.AddCancelAction(CancelCommand)
                };

                if (IsLocalOperator.IsTrue())
                {
                    options.Add(MenuActionItem.AddAction(
                        AppResource.DeleteContact,
                        Locator.DeleteContactIcon,
                        DeleteContactCommand));
                }

                SetMenuContextActions(options.ToArray());
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }

        private void AddEditContactView_BindingContextChanged(object sender, EventArgs e)
        {
            // Only a context implementing INotifyPropertyChanged is hooked; any other context
            // still gets a rebuilt menu.
            var notifier = BindingContext as INotifyPropertyChanged;
            if (notifier != null)
            {
                notifier.PropertyChanged += OnViewModelPropertyChanged;
            }
            var options = new List<MenuActionItem>()
            {
                MenuActionItem.AddCancelAction(CancelCommand)
            };

            if (IsLocalOperator.IsTrue())
            {
                options.Add(MenuActionItem.AddAction(
                    AppResource.DeleteContact,
                    Locator.DeleteContactIcon,
                    DeleteContactCommand));
            }

            SetMenuContextActions(options.ToArray());
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // nameof yields only the property names, so these checks compare the strings
            // "IsSourceConnected" and "IsLocalOperator"; changes to other properties leave the
            // menu unchanged.
            if (e.PropertyName == nameof(ViewModel.IsSourceConnected)
                || e.PropertyName == nameof(ViewModel.IsLocalOperator))
            {
                var options = new List<MenuActionItem>
                {
                    MenuActionItem.AddCancelAction(CancelCommand)
                };

                if (IsLocalOperator.IsTrue())
                {
                    options.Add(MenuActionItem.AddAction(
                        AppResource.DeleteContact,
                        Locator.DeleteContactIcon,
                        DeleteContactCommand));
                }

                SetMenuContextActions(options.ToArray());
            }
        }

        private void ContactEmailsTable_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            var cell = e.SelectedItem as UpdatedViewCell;
            if (cell == null)
            {
                return;
            }

            // Clearing the selection raises this event again with a null item, and the null check
            // above then returns early.
            ContactEmailsTable.SelectedItem = null;
        }

        private void AddEmail()
        {
            // The assignment yields the new visibility, so the control is reset only when it goes
            // from visible to hidden.
            if (!(MultiEmailControl.IsVisible = !MultiEmailControl.IsVisible))
            {
                MultiEmailControl.Reset();
            }
        }

        public new virtual AddContactViewModel ViewModel
        {
            get { return base.ViewModel as AddContactViewModel; }
        }
        /// <summary>
        /// The as-casts yield null when the bound view model is not of the requested type.
        /// </summary>
        EditContactViewModel IView<EditContactViewModel>.ViewModel => base.ViewModel as EditContactViewModel;

        private void CheckUploadActivity_OnTapped(System.Object sender, System.EventArgs e)
        {
            var cont = Locator.Container;
            var vm = cont.Resolve<IUploadStatsViewModel>("FromContact");
            var confirm = cont.Resolve<IDialogService>();
            var view = cont.Resolve<IView<IUploadStatsViewModel>>();

            // The view model is set before the push, so the page is already bound when shown.
            view.ViewModel = vm;
            // The cast throws InvalidCastException if the resolved view is not a Page.
            confirm.PushPage((Xamarin.Forms.Page)view, false);
        }
    }
}
