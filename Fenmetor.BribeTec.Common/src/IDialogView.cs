/*
 * A view bound to a dialog view model of type TViewModel.
 */
namespace Fenmetor.BribeTec.Common
{
    public interface IDialogView<TViewModel>
        where TViewModel : IDialogViewModel
    {
        TViewModel ViewModel { get; set; }
    }
}
