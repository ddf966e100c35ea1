/*
 * Xamarin.Forms page for a ViewTimeOffViewModel that builds its content when constructed and keeps
 * the model in its BindingContext.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Client.Views.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Client.Core.Helpers;

namespace Fenmetor.BribeTec.Client.Views
{
    public partial class ViewTimeOffView : BaseContentPage, IView<ViewTimeOffViewModel>
    {
        public ViewTimeOffView( IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            // Builds the page in code (ViewTimeOffView.CodeBuilt).
            InitializeComponent();
        }

        /// <summary>
        /// Reads BindingContext with "as", so it yields null when no context is set or the context
        /// is another type; setting it replaces BindingContext.
        /// </summary>
        public ViewTimeOffViewModel ViewModel { get => BindingContext as ViewTimeOffViewModel ; set => BindingContext = value; }

    }
 
}
