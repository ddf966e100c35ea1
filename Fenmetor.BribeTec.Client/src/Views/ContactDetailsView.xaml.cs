/*
 * Xamarin.Forms page that keeps its ContactDetailsViewModel in BindingContext, so assigning
 * ViewModel drives the XAML bindings.
 */
using System.Diagnostics.CodeAnalysis;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public partial class ContactDetailsView : BaseContentPage, IView<ContactDetailsViewModel>
    {
        public ContactDetailsView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            // Builds the controls declared in the page's XAML.
            InitializeComponent();
        }

        public ContactDetailsViewModel ViewModel
        {
            // Using "as" returns null, rather than throwing, when BindingContext is unset or holds
            // another type.
            get => BindingContext as ContactDetailsViewModel;
            set => BindingContext = value;
        }
    }
}
