/*
 * Two fakes for view-model tests. NavigationServiceFake records page requests and back moves
 * instead of showing pages, and keeps a stack of open dialogs. Forward and back navigation both
 * return true without changing any view. Dialogs are kept for good in Dialogs and pushed onto the
 * open stack; PopDialog takes the top one and runs its close callback after releasing the lock.
 * DialogServiceFake records the messages shown. Members the fakes do not cover throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;

namespace FenmetorBribeTec.Tests.Support
{
    /// <summary>
    /// Navigation for view-model tests: records the pages asked for with their parameters, the
    /// pages gone back to and the dialogs shown, and answers GetViewContext from Contexts.
    /// PopDialog closes the top dialog and runs its close callback, as the app's service does.
    /// </summary>
    public class NavigationServiceFake : INavigationService
    {
        /// <summary>
        /// The open dialogs, top last; each entry holds a callback, since a missing one is replaced
        /// with an empty action.
        /// </summary>
        private readonly List<(IDialogViewModel ViewModel, Action OnClose)> _open = new List<(IDialogViewModel, Action)>();

        /// <summary>
        /// Shared by GetViewContext and SaveViewContext: an item saved under a context type is
        /// returned for that type.
        /// </summary>
        public Dictionary<ContextType, object> Contexts { get; } = new Dictionary<ContextType, object>();

        public List<(Type ViewModel, INavigationParameters Parameters)> Navigations { get; } = new List<(Type, INavigationParameters)>();

        /// <summary>Pages gone back to: a view-model type, or null for a plain "back".</summary>
        public List<Type> Backs { get; } = new List<Type>();

        /// <summary>Every dialog shown, in order, open or closed.</summary>
        public List<IDialogViewModel> Dialogs { get; } = new List<IDialogViewModel>();

        /// <summary>
        /// No page is ever current here.
        /// </summary>
        public IViewModel CurrentViewModel => null;

        public Task<T> GetViewContext<T>(ContextType contextType) where T : class
            => Task.FromResult(Contexts.TryGetValue(contextType, out var value) ? value as T : null);

        public Task SaveViewContext<T>(T contextItem, ContextType contextType)
        {
            Contexts[contextType] = contextItem;
            return Task.CompletedTask;
        }

        /// <summary>
        /// There are never recent items, so callers get an empty sequence.
        /// </summary>
        public Task<IEnumerable<TEntity>> RetrieveRecentlySelectedItems<TEntity>(ContextType contextType)
            => Task.FromResult(Enumerable.Empty<TEntity>());

        /// <summary>
        /// Only records the target type and parameters; no view model is created, and the call
        /// returns true.
        /// </summary>
        public Task<bool> NavigateAsync<TViewModel>(INavigationParameters navigationParameters, bool animated, bool isModalNavigation) where TViewModel : IViewModel
        {
            lock (Navigations)
            {
                Navigations.Add((typeof(TViewModel), navigationParameters));
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// A plain back is recorded as null, and its parameters are dropped.
        /// </summary>
        public Task<bool> NavigateBackAsync(INavigationParameters navigationParameters, bool animated) => Back(null);

        public Task NavigateBackTo<TViewModel>() where TViewModel : IViewModel => Back(typeof(TViewModel));

        public Task<bool> NavigateBackToAsync<TViewModel>(INavigationParameters navigationParameters, bool animated) where TViewModel : IViewModel
            => Back(typeof(TViewModel));

        public void TryDisplayDialogWithContent<TViewModel>(string icon, string title, TViewModel viewModel, Action onClose) where TViewModel : IDialogViewModel
        {
            lock (_open)
            {
                Dialogs.Add(viewModel);
                // A missing callback becomes an empty action, so every open entry has one to run.
                _open.Add((viewModel, onClose ?? (() => { })));
            }
        }

        /// <summary>
        /// Shows the dialog with no close callback.
        /// </summary>
        public void TryDisplayDialogWithContent<TViewModel>(string icon, string title, TViewModel viewModel) where TViewModel : IDialogViewModel
            => TryDisplayDialogWithContent(icon, title, viewModel, null);

        public Task PopDialog()
        {
            // The callback is taken under the lock but run after it is released, so other threads
            // are not blocked while it runs.
            Action onClose = null;
            lock (_open)
            {
                // With no dialog open, PopDialog does nothing. Example: after opening A and then
                // B, one PopDialog removes B and runs B's callback, while Dialogs still holds
                // both.
                if (_open.Count > 0)
                {
                    onClose = _open[_open.Count - 1].OnClose;
                    _open.RemoveAt(_open.Count - 1);
                }
            }

            onClose?.Invoke();
            return Task.CompletedTask;
        }

        /// <summary>
        /// The members below are not covered and throw when called.
        /// </summary>
        public IView<TViewModel> CreateAndBindView<TViewModel>() where TViewModel : IViewModel => throw new NotSupportedException();

        public Task NavigateToCategoryAsync(NavigationCategory category) => throw new NotSupportedException();

        public Task<bool> ReplaceMainPageAsync<TViewModel>(INavigationParameters navigationParameters) where TViewModel : IViewModel => throw new NotSupportedException();

        public Task<bool> ReplaceMainPageAsync<TFlyoutViewModel, TDetailViewModel>(INavigationParameters navigationParameters, bool detailIsInNavigationPage)
            where TFlyoutViewModel : IViewModel
            where TDetailViewModel : IViewModel => throw new NotSupportedException();

        public Task<bool> ReplaceDetailPageAsync<TViewModel>(INavigationParameters navigationParameters, bool detailIsInNavigationPage) where TViewModel : IViewModel => throw new NotSupportedException();

        public Task NavigateBefore<TViewModel>() where TViewModel : IViewModel => throw new NotSupportedException();

        public Task<bool> NavigateWithClearingStackAsync<TViewModel>(int leaveFirstViewsCount, int leaveLastViewsCount, INavigationParameters navigationParameters, bool animated)
            where TViewModel : IViewModel => throw new NotSupportedException();

        public Task<bool> ReplaceCurrentPageAsync<TViewModel>(INavigationParameters navigationParameters, bool animated) where TViewModel : IViewModel => throw new NotSupportedException();

        public Task<bool> NavigateWithStackResetAsync<TViewModel>(INavigationParameters navigationParameters, bool animated) where TViewModel : IViewModel => throw new NotSupportedException();

        public Task<bool> TryNavigateWebAsync(NavigationItem navigationItem) => throw new NotSupportedException();

        public Task ClosePromptDialog() => throw new NotSupportedException();

        /// <summary>
        /// Records the target type, or null for a plain back, and reports success.
        /// </summary>
        private Task<bool> Back(Type viewModel)
        {
            lock (Backs)
            {
                Backs.Add(viewModel);
            }

            return Task.FromResult(true);
        }
    }

    /// <summary>Records the messages shown.</summary>
    public class DialogServiceFake : IDialogService
    {
        /// <summary>
        /// The action text passed with each message is not kept.
        /// </summary>
        public List<(string Title, string Message)> Messages { get; } = new List<(string, string)>();

        public Task DisplayMessage(string title, string message, string action)
        {
            lock (Messages)
            {
                Messages.Add((title, message));
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Confirmation and selection prompts throw, so a view model that reaches one fails the
        /// test.
        /// </summary>
        public Task<bool> ConfirmAsync(string title, string message, string accept, string decline) => throw new NotSupportedException();

        public Task<string> DisplaySelectionSheetAsync(string title, params string[] selections) => throw new NotSupportedException();

        public Task<bool> DisplaySelectionDialogAsync(string title, string message, string accept, string reject) => throw new NotSupportedException();
    }
}
