using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views
{
    [XamlFilePath("Views\\BookTimeOffPartialDaysView.xaml")]
    public partial class BookTimeOffPartialDaysView : BaseContentPage, IView<BookTimeOffPartialDaysViewModel>, IDisposableExtended, IDisposable
    {
    }
}
