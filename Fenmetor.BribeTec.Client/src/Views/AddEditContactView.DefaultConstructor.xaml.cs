/*
 * Gives the contact page a parameterless constructor; the same page serves both adding and editing
 * a contact, because the class declares itself a view for both view models.
 */
using Fenmetor.BribeTec.Client.Core.Handlers;
using Fenmetor.BribeTec.Client.Core.Models.Output;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Core.ViewModels.AddOrEditContact;
using Fenmetor.BribeTec.Client.Resources.Strings;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views
{
    [XamlFilePath("Views\\AddOrEditContact\\AddEditContactView.xaml")]
    public partial class AddEditContactView : BaseContentPage, IView<AddContactViewModel>, IView<EditContactViewModel>
    {
        public AddEditContactView()
        {
            // Builds the controls declared in the XAML; fields for named elements stay null until
            // this call runs.
            InitializeComponent();
        }
    }
}
