/*
 * Xamarin.Forms page for the startup view model, with its XAML compiled ahead of time. Its
 * ViewModel property reads and writes the page's BindingContext, so the view model arrives through
 * the second constructor or a later assignment.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartupView : BaseContentPage, IView<StartupViewModel>
    {
        #region Constructors
        /// <summary>
        /// Leaves BindingContext unset, so ViewModel returns null until something assigns it.
        /// </summary>
        public StartupView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            InitializeComponent();
        }

        public StartupView(StartupViewModel viewModel, IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            InitializeComponent();
            // Both assignments store the same object, because the ViewModel setter writes through
            // to BindingContext.
            BindingContext = ViewModel = viewModel;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The page's binding context, as in the other views (ViewFactory sets it after construction).
        /// </summary>
        public StartupViewModel ViewModel { get => BindingContext as StartupViewModel; set => BindingContext = value; }
        #endregion
    }
}
