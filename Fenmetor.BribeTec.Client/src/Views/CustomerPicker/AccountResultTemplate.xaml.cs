/*
 * Displays one customer search result in a Xamarin.Forms view, with one-way bindable properties
 * for a name, email list, contacts, a selection command and a parent binding context. Each
 * property wrapper only reads or writes its BindableProperty through GetValue or SetValue. When
 * the view's binding context changes, it passes either the result itself or a group's Item down to
 * the inner ResultItemGrid, so that grid binds to a search result whichever shape the surrounding
 * list supplies.
 */
namespace Fenmetor.BribeTec.Client.Views.CustomerPicker
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Input;
    using Common.Data.CustomerSearch;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>Account Result Template View</summary>
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Legacy Code")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ExcludeFromCodeCoverage]
    public partial class AccountResultTemplate
    {
        /// <summary>Name Bindable Property</summary>
        public static readonly BindableProperty NameProperty = BindableProperty.Create(nameof(Name), typeof(string), typeof(AccountResultTemplate), null, BindingMode.OneWay);

        /// <summary>Email Bindable Property</summary>
        public static readonly BindableProperty EmailProperty = BindableProperty.Create(nameof(Email), typeof(List<string>), typeof(AccountResultTemplate), new List<string>(), BindingMode.OneWay);

        /// <summary>Contacts Bindable Property</summary>
        public static readonly BindableProperty ContactsProperty = BindableProperty.Create(nameof(Contacts), typeof(List<ContactSearchResult>), typeof(AccountResultTemplate), new List<ContactSearchResult>(), BindingMode.OneWay);

        /// <summary>Item Selected Command Bindable Property</summary>
        public static readonly BindableProperty ItemSelectedCommandProperty = BindableProperty.Create(nameof(ItemSelectedCommand), typeof(ICommand), typeof(AccountResultTemplate), null, BindingMode.OneWay);

        /// <summary>Parent Binding Context Bindable Property</summary>
        public static readonly BindableProperty ParentBindingContextProperty = BindableProperty.Create(nameof(ParentBindingContext), typeof(object), typeof(AccountResultTemplate), null, BindingMode.OneWay);

        /// <summary>Initializes a new instance of the <see cref="AccountResultTemplate" /> class</summary>
        public AccountResultTemplate()
        {
            // Builds the XAML-defined elements, including ResultItemGrid, which
            // OnBindingContextChanged needs to exist before any context arrives.
            this.InitializeComponent();
        }

        /// <summary>Gets or sets Parent binding context</summary>
        public object ParentBindingContext
        {
            // Stored as a plain object, so no cast is applied and any type can be bound.
            get => this.GetValue(ParentBindingContextProperty);
            set => this.SetValue(ParentBindingContextProperty, value);
        }

        /// <summary>
        /// Gets or sets name
        /// </summary>
        public string Name
        {
            get => (string)this.GetValue(NameProperty);
            set => this.SetValue(NameProperty, value);
        }

        /// <summary>
        /// Gets or sets Emails
        /// </summary>
        public List<string> Email
        {
            get => (List<string>)this.GetValue(EmailProperty);
            set => this.SetValue(EmailProperty, value);
        }

        /// <summary>
        /// Gets or sets All Contacts
        /// </summary>
        public List<ContactSearchResult> Contacts
        {
            get => (List<ContactSearchResult>)this.GetValue(ContactsProperty);
            set => this.SetValue(ContactsProperty, value);
        }

        /// <summary>Gets or sets Item selected command</summary>
        public ICommand ItemSelectedCommand
        {
            get => (ICommand)this.GetValue(ItemSelectedCommandProperty);
            set => this.SetValue(ItemSelectedCommandProperty, value);
        }

        /// <summary>Sets the binding context of the view model</summary>
        protected override void OnBindingContextChanged()
        {
            // A null context returns before the base call, so the grid keeps whatever context it
            // had before.
            if (this.BindingContext == null)
            {
                return;
            }

            // A direct search result is handed to the grid unchanged.
            if (this.BindingContext is CustomerSearchResult)
            {
                this.ResultItemGrid.BindingContext = this.BindingContext;
            }
            else
            {
                // A group passes only its Item to the grid; a context of any other type leaves the
                // grid's context as it was.
                if (this.BindingContext is CustomerSearchListGroup customerSearchListGroup)
                {
                    this.ResultItemGrid.BindingContext = customerSearchListGroup.Item;
                }
            }

            // Runs after the grid has been given its context, and raises BindingContextChanged for
            // listeners.
            base.OnBindingContextChanged();
        }
    }
}
