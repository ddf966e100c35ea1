/*
 * Wraps another navigation service and lets only one page-changing navigation run at a time. Calls
 * that arrive while one is running are dropped, not queued: they return false or complete at once.
 * A navigation that throws is recorded through Telemetry and reported as false instead of reaching
 * the caller. Back navigation, view creation, context storage and dialog calls are forwarded
 * straight to the wrapped service with no gating. The context methods cast that service to
 * INavigationContext, so it must implement both interfaces.
 */
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Diagnostics;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Client.Services.Navigation
{
    [ExcludeFromCodeCoverage]
    public class MonitoredNavigationService : INavigationService, INavigationContext
    {
		#region Private Members
		/// <summary>
		/// A gate with a single slot, shared by every monitored call. A CurrentCount of zero means
		/// a monitored navigation is in progress.
		/// </summary>
		private readonly SemaphoreSlim _isExecutingLock;
        private readonly INavigationService _navigationService;
        #endregion
        public MonitoredNavigationService(INavigationService navigationServiceToMonitor)
        {
            // The initial count of 1 lets exactly one monitored action hold the gate.
            _isExecutingLock = new SemaphoreSlim(1);
            // Every call is delegated to this instance. The INavigationContext members cast it, so
            // a service without that interface throws InvalidCastException there.
            _navigationService = navigationServiceToMonitor;
        }
        /// <summary>
        /// Not gated. It returns whatever the wrapped service reports at the moment of the call.
        /// </summary>
        public IViewModel CurrentViewModel => _navigationService.CurrentViewModel;

        #region INavigationService 
        /// <summary>
        /// Forwarded without gating, so views can be created while a navigation holds the gate.
        /// </summary>
        public IView<TViewModel> CreateAndBindView<TViewModel>() where TViewModel : IViewModel
        {
            return _navigationService.CreateAndBindView<TViewModel>();
        }

        public Task<bool> ReplaceMainPageAsync<TViewModel>(INavigationParameters navigationParameters) where TViewModel : IViewModel
        {
            // Through MonitorAction, a call made while another monitored navigation runs returns
            // false without navigating. An exception also becomes false.
            return MonitorAction(async () => await _navigationService.ReplaceMainPageAsync<TViewModel>(navigationParameters).ConfigureAwait(false));
        }

        public Task<bool> ReplaceMainPageAsync<TFlyoutViewModel, TDetailViewModel>(
            INavigationParameters navigationParameters, bool detailIsInNavigationPage)
            where TFlyoutViewModel : IViewModel where TDetailViewModel : IViewModel
        {
            // Both type arguments and the flag are passed through unchanged. Only the gating is
            // added.
            return MonitorAction(async () => await _navigationService.ReplaceMainPageAsync<TFlyoutViewModel, TDetailViewModel>(navigationParameters, detailIsInNavigationPage).ConfigureAwait(false));
        }         

        public Task<bool> ReplaceDetailPageAsync<TViewModel>(INavigationParameters navigationParameters, bool detailIsInNavigationPage) where TViewModel : IViewModel
        {
            return MonitorAction(async () => await _navigationService.ReplaceDetailPageAsync<TViewModel>(navigationParameters, detailIsInNavigationPage).ConfigureAwait(false));
        }

        public Task<bool> NavigateAsync<TViewModel>(INavigationParameters navigationParameters, bool animated, bool isModalNavigation) where TViewModel : IViewModel
        {
            return MonitorAction(async () => await _navigationService.NavigateAsync<TViewModel>(navigationParameters, animated, isModalNavigation).ConfigureAwait(false));
        }

        public Task<bool> NavigateWithStackResetAsync<TViewModel>(INavigationParameters navigationParameters, bool animated) where TViewModel : IViewModel
        {
            return MonitorAction(async () => await _navigationService.NavigateWithStackResetAsync<TViewModel>(navigationParameters, animated).ConfigureAwait(false));
        }

        /// <summary>
        /// The two counts are passed through unchanged. The wrapped service decides which views are
        /// kept.
        /// </summary>
        public Task<bool> NavigateWithClearingStackAsync<TViewModel>(
            int leaveFirstViewsCount, int leaveLastViewsCount,
            INavigationParameters navigationParameters, bool animated) where TViewModel : IViewModel
        {
            return MonitorAction(async ()
                => await _navigationService.NavigateWithClearingStackAsync<TViewModel>(leaveFirstViewsCount, leaveLastViewsCount, navigationParameters, animated).ConfigureAwait(false));
        }

        public Task<bool> ReplaceCurrentPageAsync<TViewModel>(INavigationParameters navigationParameters, bool animated) where TViewModel : IViewModel
        {
            return MonitorAction(async () => await _navigationService.ReplaceCurrentPageAsync<TViewModel>(navigationParameters, animated).ConfigureAwait(false));
        }

        /// <summary>
        /// Not gated: it can run while a monitored navigation holds the slot, and its exceptions
        /// reach the caller instead of Telemetry.
        /// </summary>
        public Task<bool> NavigateBackAsync(INavigationParameters navigationParameters, bool animated)
        {
            // No need for monitoring, since the last page is closed, another navigation action has taken off
            return _navigationService.NavigateBackAsync(navigationParameters, animated);
        }

        public Task<bool> NavigateBackToAsync<TViewModel>(INavigationParameters navigationParameters, bool animated) where TViewModel : IViewModel
        {
            return MonitorAction(async () => await _navigationService.NavigateBackToAsync<TViewModel>(navigationParameters, animated).ConfigureAwait(false));
        }

        public Task NavigateToCategoryAsync(NavigationCategory category)
        {
            // Uses the overload without a result, so a dropped or failed call completes normally
            // and looks the same as a success to the caller.
            return MonitorAction(async () => await _navigationService.NavigateToCategoryAsync(category).ConfigureAwait(false));
        }
        #endregion
        #region INavigationContext
        
        public Task<T> GetViewContext<T>(ContextType contextType) where T : class
        {
            // Context calls bypass the gate, so context can be read or saved during a running
            // navigation.
            return ((INavigationContext) _navigationService).GetViewContext<T>(contextType);
        }

        public Task<bool> TryNavigateWebAsync(NavigationItem navigationItem)
        {
            // Called through INavigationService without a cast and without gating. The same holds
            // for NavigateBackTo and NavigateBefore below.
            return _navigationService.TryNavigateWebAsync(navigationItem);
        }

        public Task SaveViewContext<T>(T contextItem, ContextType contextType)
        {
            return ((INavigationContext)_navigationService).SaveViewContext<T>(contextItem, contextType);
        }

        public Task<IEnumerable<TEntity>> RetrieveRecentlySelectedItems<TEntity>(ContextType contextType)
        {
            return ((INavigationContext) _navigationService).RetrieveRecentlySelectedItems<TEntity>(contextType);
        }

        public Task NavigateBackTo<TViewModel>() where TViewModel : IViewModel
        {
            return _navigationService.NavigateBackTo<TViewModel>();
        }

        public Task NavigateBefore<TViewModel>() where TViewModel : IViewModel
        {
            return _navigationService.NavigateBefore<TViewModel>();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Drops calls instead of queuing them. Example: a double tap starts navigation A; the
        /// second tap finds CurrentCount 0 and gets false, so only one page is pushed.
        /// </summary>
        private async Task<bool> MonitorAction(Func<Task<bool>> action)
        {
            if (_isExecutingLock.CurrentCount == 0)
            {
                return false;
            }
            // Takes the slot. The finally block releases it whether the action returns true,
            // returns false or throws, so the gate never stays closed after a failure.
            await _isExecutingLock.WaitAsync().ConfigureAwait(false);
            try
            {
                return await action().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // The exception is recorded and the failure is reported as false, so callers see
                // only "did not navigate".
                Telemetry.TrackError(e);
                return false;
            }
            finally
            {
                _isExecutingLock.Release();
            }
        }

        /// <summary>
        /// Same gating and error handling as the bool overload, for actions that produce no result.
        /// A dropped call returns before touching the semaphore.
        /// </summary>
        private async Task MonitorAction(Func<Task> action)
        {
            if (_isExecutingLock.CurrentCount == 0)
            {
                return;
            }

            await _isExecutingLock.WaitAsync().ConfigureAwait(false);
            try
            {
                await action().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Telemetry.TrackError(e);
            }
            finally
            {
                _isExecutingLock.Release();
            }
        }

        /// <summary>
        /// Dialog calls are forwarded without gating, so a dialog can open while a navigation is in
        /// progress.
        /// </summary>
        public void TryDisplayDialogWithContent<TViewModel>(string icon, string title, TViewModel viewModel)
            where TViewModel : IDialogViewModel
        {
            _navigationService.TryDisplayDialogWithContent(icon, title, viewModel);
        }

        public void TryDisplayDialogWithContent<TViewModel>(string icon, string title, TViewModel viewModel, Action onClose)
            where TViewModel : IDialogViewModel
        {
            _navigationService.TryDisplayDialogWithContent(icon, title, viewModel, onClose);
        }

        public Task PopDialog()
        {
            return _navigationService.PopDialog();
        }
        public Task ClosePromptDialog()
        {
            return _navigationService.ClosePromptDialog();
        }
        #endregion
    }
}
