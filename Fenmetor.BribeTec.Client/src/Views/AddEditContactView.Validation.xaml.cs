/*
 * Feeds the contact form's entry events into the bound view model's validation fields and routes
 * the hardware back button through that view model. The page implements the view contract for both
 * add and edit view models, each resolved from BindingContext on demand. The event handlers and
 * back handling resolve the add view model.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Fenmetor.BribeTec.Client.Core;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Core.ViewModels.AddOrEditContact;
using Fenmetor.BribeTec.Client.Resources.Strings;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Diagnostics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views
{
    /// <summary>
    ///     View representing add contact flow.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddEditContactView : BaseContentPage, IView<AddContactViewModel>, IView<EditContactViewModel>
    {
        [SuppressMessage("ncrunch: no coverage", "Wrapper for Forms")]
        public AddEditContactView()
        {
            //ncrunch: no coverage start
            InitializeComponent();
            //ncrunch: no coverage end
        }

        /// <summary>
        /// Explicit interface member: reads BindingContext on each access and throws
        /// InvalidOperationException if it is not an add view model.
        /// </summary>
        [IgnoreDisconnect]
        AddContactViewModel IView<AddContactViewModel>.ViewModel =>
            BindingContext as AddContactViewModel ?? throw new InvalidOperationException(BugTrapDictionary.Instance.CastInViewClient);

        /// <summary>
        /// Same lookup as the add view model, but for the edit view model.
        /// </summary>
        [IgnoreDisconnect]
        EditContactViewModel IView<EditContactViewModel>.ViewModel =>
            BindingContext as EditContactViewModel ?? throw new InvalidOperationException(BugTrapDictionary.Instance.CastInViewClient);

        #region System Event Handlers

        /// <summary>
        /// A value of exactly "0" sets the empty-field message; anything else, including "05", sets
        /// null. The first- and last-name handlers follow the same rule.
        /// </summary>
        private void PhoneNumber_TextChanged(object sender, EventChange changed)
        {
            ((IView<AddContactViewModel>)this).ViewModel.Commands.UpdatePhoneNumber = changed.Value == "0" ? CommonStrings.ValidationEmpty : null;
        }

        private void FirstName_TextChanged(object sender, EventChange changed)
        {
            ((IView<AddContactViewModel>)this).ViewModel.Commands.UpdateFirstName = changed.Value == "0" ? CommonStrings.ValidationEmpty : null;
        }

        private void LastName_TextChanged(object sender, EventChange changed)
        {
            ((IView<AddContactViewModel>)this).ViewModel.Commands.UpdateLastName = changed.Value == "0" ? CommonStrings.ValidationEmpty : null;
        }

        /// <summary>
        /// Any keystroke resets the changed flag to false.
        /// </summary>
        private void Email_TextChanged(object sender, EventChange changed)
        {
            ((IView<AddContactViewModel>)this).ViewModel.Commands.IsValidEmailChanged = false;
        }

        /// <summary>
        /// Completing the entry sets the validity state back to null.
        /// </summary>
        private void Email_Completed(object sender, EventArgs e)
        {
            ((IView<AddContactViewModel>)this).ViewModel.Commands.IsValidEmail = null;
        }

        #endregion

        #region Lifecycle

        /// <summary>
        /// The empty override means the base page's appearing logic never runs here.
        /// </summary>
        protected override void OnAppearing() { }

        protected override bool OnBackButtonPressed()
        {
            // When the view model returns false, base back handling runs; its result is discarded.
            if (!((IView<AddContactViewModel>)this).ViewModel.Commands.OnBackButtonPressed())
            {
                base.OnBackButtonPressed();
            }

            // Returning true marks the press as handled.
            return true;
        }

        #endregion
    }
}
