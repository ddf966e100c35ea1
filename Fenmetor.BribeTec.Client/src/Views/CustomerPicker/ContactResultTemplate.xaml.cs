/*
 * A Xamarin.Forms view that shows one contact row in a customer search list. It exposes bindable
 * properties for a name, a list of email addresses, a primary-contact flag, a selection command
 * and a parent binding context. When its binding context changes, it points the inner grid at a
 * CustomerSearchResult, taken either directly from the context or from a group's Item.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Fenmetor.BribeTec.Client.Converters;
using Fenmetor.BribeTec.Common.Data.CustomerSearch;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.CustomerPicker
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ExcludeFromCodeCoverage]
    public partial class ContactResultTemplate : ContentView
    {
        public static readonly BindableProperty NameProperty = BindableProperty.Create(nameof(Name), typeof(string), typeof(ContactResultTemplate), default(string));
        /// <summary>
        /// The stored value is a list of strings, while the Email property below exposes only a
        /// single string.
        /// </summary>
        public static readonly BindableProperty EmailProperty = BindableProperty.Create(nameof(Email), typeof(List<string>), typeof(ContactResultTemplate), new List<string>());
        public static readonly BindableProperty IsPrimaryContactProperty = BindableProperty.Create(nameof(IsPrimaryContact), typeof(bool), typeof(ContactResultTemplate), default(bool));
        public static readonly BindableProperty ItemSelectedCommandProperty = BindableProperty.Create(nameof(ItemSelectedCommand), typeof(Command<CustomerSearchResult>), typeof(ContactResultTemplate), default(Command<CustomerSearchResult>));
        public static readonly BindableProperty ParentBindingContextProperty = BindableProperty.Create(nameof(ParentBindingContext), typeof(object), typeof(AccountResultTemplate), default(object));


        public ContactResultTemplate()
        {
            InitializeComponent();
        }

        public object ParentBindingContext
        {
            get => this.GetValue(ParentBindingContextProperty);
            set => this.SetValue(ParentBindingContextProperty, value);
        }

        public string Name
        {
            get => (string)this.GetValue(NameProperty);
            set => this.SetValue(NameProperty, value);
        }

        /// <summary>
        /// Email has no setter, so addresses can only be supplied by setting or binding
        /// EmailProperty.
        /// </summary>
        public string Email
        {
            get
            {
                var emails = (List<string>)this.GetValue(EmailProperty);
                // Returns the first address, or an empty string when the list is null or empty;
                // for example, ["a@x", "b@x"] yields "a@x".
                return emails != null && emails.Any() ? emails.First() : string.Empty;
            }
        }

        public bool IsPrimaryContact
        {
            get => (bool)this.GetValue(IsPrimaryContactProperty);
            set => this.SetValue(IsPrimaryContactProperty, value);
        }

        public Command<CustomerSearchResult> ItemSelectedCommand
        {
            get => (Command<CustomerSearchResult>)this.GetValue(ItemSelectedCommandProperty);
            set => this.SetValue(ItemSelectedCommandProperty, value);
        }

        protected override void OnBindingContextChanged()
        {
            // With a null context the method returns early, so the grid keeps its previous context
            // and the base handler is not called.
            if (this.BindingContext == null)
            {
                return;
            }

            // If the context is neither type, the grid's binding context is left unchanged.
            if (this.BindingContext is CustomerSearchResult)
            {
                this.ResultItemGrid.BindingContext = this.BindingContext;
            }
            else if (this.BindingContext is CustomerSearchListGroup group)
            {
                this.ResultItemGrid.BindingContext = group.Item;
            }

            // The base handler runs only after the grid's context has been assigned.
            base.OnBindingContextChanged();
        }
    }
}
