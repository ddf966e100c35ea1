using Fenmetor.BribeTec.Common;

namespace Fenmetor.BribeTec.Client.Services
{
    /// <summary>
    /// Creates a page together with its view model, both resolved from the container.
    /// </summary>
    public interface IViewFactory
    {
        IView<TViewModel> CreateAndBindView<TViewModel>() where TViewModel : IViewModel;
    }
}
