/*
 * Code-behind for a Xamarin.Forms page that loads its compiled XAML layout and exposes its binding
 * context as a typed workflow-selection view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Fenmetor.BribeTec.Client.Core.ViewModels.ItTicketing;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;

namespace Fenmetor.BribeTec.Client.Views.ItTicketing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorkflowSelectionView : BaseContentPage, IView<WorkflowSelectionViewModel>
    {
        public WorkflowSelectionView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            InitializeComponent();
        }

        #region IView<WorkflowSelectionViewModel>

        /// <summary>
        /// Hides the base class's ViewModel member with a typed one whose only storage is
        /// BindingContext, so setting it rebinds the XAML.
        /// </summary>
        public new WorkflowSelectionViewModel ViewModel
        {
            // Yields null when BindingContext holds any other type, because of the as cast.
            get => BindingContext as WorkflowSelectionViewModel;
            set => BindingContext = value;
        }

        #endregion
    }
}
