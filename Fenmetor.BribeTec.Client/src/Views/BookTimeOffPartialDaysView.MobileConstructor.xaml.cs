/*
 * Gives the partial-days time-off page, declared as a view of BookTimeOffPartialDaysViewModel, a
 * parameterless constructor that runs the mobile component initializer.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Common;

using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views
{
    [XamlFilePath("Views\\BookTimeOffPartialDaysView.xaml")]
    public partial class BookTimeOffPartialDaysView : BaseContentPage, IView<BookTimeOffPartialDaysViewModel>
    {
		#region Constructors
		public BookTimeOffPartialDaysView()
        {
            // Runs inside the constructor, so this setup is done before the new page reaches its
            // caller.
            this.InitializeMobileComponent();
        }
        #endregion
    }
}
