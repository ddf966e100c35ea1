/*
 * A view that holds its view model and reports its disposal state.
 */
namespace Fenmetor.BribeTec.Common
{
    public interface IView<TViewModel> : IDisposableExtended where TViewModel : IViewModel
    {
        TViewModel ViewModel { get; set; }
    }
}
