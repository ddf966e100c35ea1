/*
 * Supplies the parameterless constructor of a partial Xamarin.Forms page for
 * PreviousInvoicesCreditViewModel, which only loads the page's compiled XAML.
 */
using Autofac;
using Fenmetor.BribeTec.Client.Core.ViewModels.Billing;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Billing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PreviousInvoicesCreditView : BaseContentPage, IView<PreviousInvoicesCreditViewModel>, IDisposableExtended, IDisposable
    {
        /// <summary>
        /// Ctor
        /// </summary>
        public PreviousInvoicesCreditView()
        {
            // Builds the XAML-declared controls; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
