/*
 * A Xamarin.Forms dialog page whose view model lives in its BindingContext; tapping a list item
 * forwards the tapped option to the view model's select command.
 */
#pragma warning disable CA1001
using System.Diagnostics.CodeAnalysis;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.Dialog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ExcludeFromCodeCoverage]
    public partial class SelectorDialogView : ContentPage, IDialogView<SelectorDialogViewModel>
    {
        public SelectorDialogView()
        {
            InitializeComponent();
        }

        public SelectorDialogViewModel ViewModel
        {
            // Yields null when the BindingContext holds any other type.
            get => BindingContext as SelectorDialogViewModel;
            set => BindingContext = value;
        }

        private void ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Does nothing without a view model or command; the cast throws if the tapped item is
            // not an Option.
            ViewModel?.SelectCommand?.Execute((Option)e.Item);
        }
    }
}
#pragma warning restore CA1001
