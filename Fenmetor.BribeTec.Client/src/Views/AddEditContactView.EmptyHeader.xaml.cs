using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Client.Core.ViewModels.AddOrEditContact;

namespace Fenmetor.BribeTec.Client.Views
{
    [XamlFilePath("Views\\AddOrEditContact\\AddEditContactView.xaml")]
    public partial class AddEditContactView : BaseContentPage, IView<AddContactViewModel> , IView<EditContactViewModel>
    {
    }
}
