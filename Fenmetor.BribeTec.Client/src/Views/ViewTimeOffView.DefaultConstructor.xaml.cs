/*
 * Builds the parameterless view bound to ViewTimeOffViewModel, loading its markup and then showing
 * its buttons.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views
{
    public partial class ViewTimeOffView : IView<ViewTimeOffViewModel>
    {
        #region Constructors

        public ViewTimeOffView() : base()
        {
            InitializeComponent();
            // Set after InitializeComponent, so this value replaces any set while the markup
            // loads.
            this.AreButtonsVisible = true;
        }
        #endregion
    }
}
