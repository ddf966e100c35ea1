/*
 * Navigation contract for the app, built on INavigationContext. Targets are chosen by view model
 * type, constrained to IViewModel for pages and IDialogViewModel for dialogs. Many calls take
 * INavigationParameters, several also take an animated flag, and most return an awaitable bool.
 * The methods cover forward and modal navigation, going back, replacing the main, detail or
 * current page, clearing or resetting the stack, opening web items, and showing or closing
 * dialogs. CurrentViewModel exposes the active view model.
 */
using System.Threading.Tasks;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;

namespace Fenmetor.BribeTec.Common
{
    public interface INavigationService : INavigationContext
    {
        /// <summary>
        /// Creates and binds the view for given view model.
        /// </summary>
        /// <typeparam name="TViewModel">The view model type for view creation.</typeparam>
        IView<TViewModel> CreateAndBindView<TViewModel>() where TViewModel : IViewModel;

        Task NavigateToCategoryAsync(NavigationCategory category);

        Task<bool> ReplaceMainPageAsync<TViewModel>(INavigationParameters navigationParameters) where TViewModel : IViewModel;

        Task<bool> ReplaceMainPageAsync<TFlyoutViewModel, TDetailViewModel>(INavigationParameters navigationParameters, bool detailIsInNavigationPage)
            where TFlyoutViewModel : IViewModel
            where TDetailViewModel : IViewModel;

        Task<bool> ReplaceDetailPageAsync<TViewModel>(INavigationParameters navigationParameters, bool detailIsInNavigationPage) where TViewModel : IViewModel;

        Task<bool> NavigateBackAsync(INavigationParameters navigationParameters, bool animated);

        /// <summary>
        /// NavigateBackTo and NavigateBefore return a plain Task, unlike the bool-returning
        /// navigation methods.
        /// </summary>
        Task NavigateBackTo<TViewModel>() where TViewModel : IViewModel;

        Task NavigateBefore<TViewModel>() where TViewModel : IViewModel;

        Task<bool> NavigateAsync<TViewModel>(INavigationParameters navigationParameters, bool animated, bool isModalNavigation) where TViewModel : IViewModel;

        Task<bool> NavigateWithClearingStackAsync<TViewModel>(int leaveFirstViewsCount, int leaveLastViewsCount, INavigationParameters navigationParameters, bool animated)
            where TViewModel : IViewModel;

        Task<bool> ReplaceCurrentPageAsync<TViewModel>(INavigationParameters navigationParameters, bool animated) where TViewModel : IViewModel;

        Task<bool> NavigateWithStackResetAsync<TViewModel>(INavigationParameters navigationParameters, bool animated) where TViewModel : IViewModel;

        Task<bool> NavigateBackToAsync<TViewModel>(INavigationParameters navigationParameters, bool animated) where TViewModel : IViewModel;

        Task<bool> TryNavigateWebAsync(NavigationItem navigationItem);

        /// <summary>
        /// Two overloads exist; this one also takes an onClose callback, and the other omits it.
        /// </summary>
        void TryDisplayDialogWithContent<TViewModel>(string icon, string title, TViewModel viewModel, System.Action onClose)
            where TViewModel : IDialogViewModel;

        void TryDisplayDialogWithContent<TViewModel>(string icon, string title, TViewModel viewModel)
            where TViewModel : IDialogViewModel;

        Task PopDialog();

        Task ClosePromptDialog();

        IViewModel CurrentViewModel { get; }
    }
}
