using Autofac;
using Fenmetor.BribeTec.Client.Core.AppStart;
using Fenmetor.BribeTec.Client.Utils;
using Fenmetor.BribeTec.Common;

namespace Fenmetor.BribeTec.Client.Services
{
    /// <summary>
    /// Each page within the application must be created using an IoC container.
    /// This is because, each page is constructed with the dependency resolved view model.
    /// 
    /// The other option would have been to create an additional constructor that accepted
    /// a view model, however, I would like to keep the view model creation out of the view
    /// 
    /// </summary>
    public class ViewFactory : IViewFactory
    {
        /// <summary>
        /// Resolves the view and its view model from the same child scope so they share scoped
        /// dependencies. The view model is assigned after construction, which keeps its creation
        /// out of the view.
        /// </summary>
        public IView<TViewModel> CreateAndBindView<TViewModel>() where TViewModel : IViewModel
        {
            using (var scope = AppContainer.Container.BeginLifetimeScope())
            {
                var view = scope.Resolve<IView<TViewModel>>();
                view.ViewModel = scope.Resolve<TViewModel>();
                return view;
            }
        }
    }
}
