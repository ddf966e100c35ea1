using Autofac;
using Autofac.Core.Registration;
using Fenmetor.BribeTec.Client.Core.AppStart;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Utils.Navigation;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Navigation;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.Telemetry;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Services.Navigation
{
    /// <summary>
    /// Shows the view registered for a view model. Pages go onto the detail's navigation page (or
    /// the modal stack), the flyout's detail or the main page; dialogs go onto the popup stack.
    /// Every change to the pages runs on the main thread. The page and its view model are told
    /// OnNavigatingToAsync before the page is shown (awaited) and OnNavigatedToAsync after it is
    /// shown, on the main thread, once the navigation call has returned; pages that are removed
    /// are told OnNavigatedFromAsync at the same moment and are then disposed.
    /// </summary>
    public class NavigationService : NavigationContext, INavigationService
    {
        /// <summary>
        /// Close callbacks of the dialogs on the popup stack, by popup page. Static because every
        /// resolve of INavigationService makes a new instance, and the one that closes a dialog
        /// is often not the one that opened it.
        /// </summary>
        private static readonly Dictionary<Page, Action> OpenDialogs = new Dictionary<Page, Action>();

        private readonly IMainPageProvider _mainPageProvider;
        private readonly IViewFactory _viewFactory;
        private readonly IPromptDialog _promptDialog;
        private readonly IDeviceHelper _deviceHelper;
        private readonly ITelemetryService _telemetryService;

        public NavigationService(
            IMainPageProvider mainPageProvider,
            INavigationStore navigationStore,
            IViewFactory viewFactory,
            IConfiguration configuration,
            IPromptDialog promptDialog,
            IDeviceHelper deviceHelper,
            ITelemetryService telemetryService)
            : base(navigationStore, configuration)
        {
            _mainPageProvider = mainPageProvider;
            _viewFactory = viewFactory;
            _promptDialog = promptDialog;
            _deviceHelper = deviceHelper;
            _telemetryService = telemetryService;

            if (_promptDialog != null)
            {
                _promptDialog.OnClosing += (sender, args) => ReportDialogClosed(sender as Page);
            }
        }

        /// <summary>
        /// The view model bound to the page on top: the top modal page, else the detail's current
        /// page, else the main page.
        /// </summary>
        public IViewModel CurrentViewModel => CurrentPage?.BindingContext as IViewModel;

        private Page MainPage => _mainPageProvider.MainPage;

        private Page CurrentPage
        {
            get
            {
                var modalPage = MainPage?.Navigation.ModalStack.LastOrDefault();
                return TopOf(modalPage ?? MainPage);
            }
        }

        /// <summary>
        /// The navigation page that holds the pushed pages: the flyout's detail, or the main page
        /// itself. Null when neither is a navigation page.
        /// </summary>
        private NavigationPage DetailNavigationPage
        {
            get
            {
                var mainPage = MainPage;
                if (mainPage is FlyoutPage flyoutPage)
                {
                    return flyoutPage.Detail as NavigationPage;
                }

                return mainPage as NavigationPage;
            }
        }

        public IView<TViewModel> CreateAndBindView<TViewModel>() where TViewModel : IViewModel
        {
            try
            {
                return _viewFactory.CreateAndBindView<TViewModel>();
            }
            catch (ComponentNotRegisteredException exception)
            {
                throw new InvalidPageNavigationException($"No view is registered for {typeof(TViewModel).Name}.", exception);
            }
        }

        public async Task NavigateToCategoryAsync(NavigationCategory category)
        {
            if (category == null)
            {
                return;
            }

            switch (category.Title)
            {
                case "Home":
                    // The home page is not rebuilt while it is the page shown.
                    if (await OnMainThread(() => CurrentPage?.BindingContext is HomePageViewModel).ConfigureAwait(false))
                    {
                        return;
                    }

                    await ReplaceDetailPageAsync<HomePageViewModel>(
                        new NavigationParameters { { "Category", CategoryType.Welcome } }, true).ConfigureAwait(false);
                    break;
                case "Customer":
                    // The customer entry lists the Company navigation items.
                    await ReplaceDetailPageAsync<CategoryViewModel>(
                        new NavigationParameters { { "Category", CategoryType.Company } }, true).ConfigureAwait(false);
                    break;
                case "Centre":
                    await ReplaceDetailPageAsync<CategoryViewModel>(
                        new NavigationParameters { { "Category", CategoryType.Centre } }, true).ConfigureAwait(false);
                    break;
                case "Personal":
                    await ReplaceDetailPageAsync<CategoryViewModel>(
                        new NavigationParameters { { "Category", CategoryType.Personal } }, true).ConfigureAwait(false);
                    break;
                case "Settings":
                    await ReplaceDetailPageAsync<CategoryViewModel>(
                        new NavigationParameters { { "Category", CategoryType.Settings } }, true).ConfigureAwait(false);
                    break;
            }
        }

        public async Task<bool> ReplaceMainPageAsync<TViewModel>(INavigationParameters navigationParameters) where TViewModel : IViewModel
        {
            var parameters = Prepare(navigationParameters, NavigationMode.New);
            var view = await OnMainThread(() => CreateAndBindView<TViewModel>()).ConfigureAwait(false);
            var page = AsPage(view);
            await NotifyNavigatingToAsync(page, view.ViewModel, parameters).ConfigureAwait(false);

            var removed = await OnMainThread(async () =>
            {
                // A new main page replaces everything shown, the modal pages as well.
                var removedPages = MainPage == null ? new List<Page>() : await PopAllModalPagesAsync().ConfigureAwait(true);
                removedPages.AddRange(PagesOf(MainPage));
                _mainPageProvider.MainPage = page;
                return removedPages;
            }).ConfigureAwait(false);

            CompleteNavigation(page, view.ViewModel, parameters, removed);
            return true;
        }

        public async Task<bool> ReplaceMainPageAsync<TFlyoutViewModel, TDetailViewModel>(INavigationParameters navigationParameters, bool detailIsInNavigationPage)
            where TFlyoutViewModel : IViewModel
            where TDetailViewModel : IViewModel
        {
            var parameters = Prepare(navigationParameters, NavigationMode.New);
            var flyoutView = await OnMainThread(() => CreateAndBindView<TFlyoutViewModel>()).ConfigureAwait(false);
            var detailView = await OnMainThread(() => CreateAndBindView<TDetailViewModel>()).ConfigureAwait(false);
            var flyoutPage = AsPage(flyoutView);
            var detailPage = AsPage(detailView);

            await NotifyNavigatingToAsync(flyoutPage, flyoutView.ViewModel, parameters).ConfigureAwait(false);
            await NotifyNavigatingToAsync(detailPage, detailView.ViewModel, parameters).ConfigureAwait(false);

            var result = await OnMainThread(async () =>
            {
                var removedPages = MainPage == null ? new List<Page>() : await PopAllModalPagesAsync().ConfigureAwait(true);

                // A flyout view that is a FlyoutPage itself (NavigationHost) hosts the detail;
                // any other page becomes the flyout of a new FlyoutPage.
                var host = flyoutPage as FlyoutPage;
                if (host == null)
                {
                    if (string.IsNullOrEmpty(flyoutPage.Title))
                    {
                        flyoutPage.Title = flyoutView.ViewModel?.Title ?? " ";
                    }

                    host = new FlyoutPage { Flyout = flyoutPage };
                }

                host.Detail = detailIsInNavigationPage ? new NavigationPage(detailPage) : detailPage;
                removedPages.AddRange(PagesOf(MainPage));
                _mainPageProvider.MainPage = host;
                return (Host: host, Removed: removedPages);
            }).ConfigureAwait(false);

            CompleteNavigation(result.Host, flyoutView.ViewModel, parameters, result.Removed);
            CompleteNavigation(detailPage, detailView.ViewModel, parameters, Array.Empty<Page>());
            return true;
        }

        public async Task<bool> ReplaceDetailPageAsync<TViewModel>(INavigationParameters navigationParameters, bool detailIsInNavigationPage) where TViewModel : IViewModel
        {
            if (!(await OnMainThread(() => MainPage is FlyoutPage).ConfigureAwait(false)))
            {
                // Without a flyout there is no detail to replace.
                return false;
            }

            var parameters = Prepare(navigationParameters, NavigationMode.New);
            var view = await OnMainThread(() => CreateAndBindView<TViewModel>()).ConfigureAwait(false);
            var page = AsPage(view);
            await NotifyNavigatingToAsync(page, view.ViewModel, parameters).ConfigureAwait(false);

            var oldDetail = await OnMainThread(() =>
            {
                if (!(MainPage is FlyoutPage flyoutPage))
                {
                    return null;
                }

                var previous = flyoutPage.Detail;
                flyoutPage.Detail = detailIsInNavigationPage ? new NavigationPage(page) : page;

                // In split mode the flyout is always shown and IsPresented cannot change; in the
                // other modes the flyout is closed so the new detail is seen.
                if (flyoutPage.FlyoutLayoutBehavior != FlyoutLayoutBehavior.Split
                    && ((IFlyoutPageController)flyoutPage).CanChangeIsPresented
                    && flyoutPage.IsPresented)
                {
                    flyoutPage.IsPresented = false;
                }

                return previous;
            }).ConfigureAwait(false);

            CompleteNavigation(page, view.ViewModel, parameters, PagesOf(oldDetail));
            return true;
        }

        public async Task<bool> NavigateAsync<TViewModel>(INavigationParameters navigationParameters, bool animated, bool isModalNavigation) where TViewModel : IViewModel
        {
            var parameters = Prepare(navigationParameters, isModalNavigation ? NavigationMode.PushModal : NavigationMode.Push);
            var view = await OnMainThread(() => CreateAndBindView<TViewModel>()).ConfigureAwait(false);
            var page = AsPage(view);
            await NotifyNavigatingToAsync(page, view.ViewModel, parameters).ConfigureAwait(false);

            await OnMainThread(async () =>
            {
                var navigationPage = DetailNavigationPage;

                // A page pushed while a modal page is shown stays above it, so it goes onto the
                // modal stack as well; so does a push without a navigation page.
                if (isModalNavigation || navigationPage == null || MainPage.Navigation.ModalStack.Count > 0)
                {
                    await MainPage.Navigation.PushModalAsync(page, animated);
                }
                else
                {
                    await navigationPage.PushAsync(page, animated);
                }
            }).ConfigureAwait(false);

            CompleteNavigation(page, view.ViewModel, parameters, Array.Empty<Page>());
            return true;
        }

        public async Task<bool> NavigateWithStackResetAsync<TViewModel>(INavigationParameters navigationParameters, bool animated) where TViewModel : IViewModel
        {
            var parameters = Prepare(navigationParameters, NavigationMode.New);
            var view = await OnMainThread(() => CreateAndBindView<TViewModel>()).ConfigureAwait(false);
            var page = AsPage(view);
            await NotifyNavigatingToAsync(page, view.ViewModel, parameters).ConfigureAwait(false);

            var removed = await OnMainThread(async () =>
            {
                var removedPages = await PopAllModalPagesAsync().ConfigureAwait(true);
                var navigationPage = DetailNavigationPage;
                if (navigationPage == null)
                {
                    removedPages.AddRange(PagesOf(MainPage));
                    _mainPageProvider.MainPage = new NavigationPage(page);
                    return removedPages;
                }

                var oldStack = navigationPage.Navigation.NavigationStack.ToList();
                await navigationPage.PushAsync(page, animated);
                foreach (var oldPage in oldStack)
                {
                    navigationPage.Navigation.RemovePage(oldPage);
                    removedPages.Add(oldPage);
                }

                return removedPages;
            }).ConfigureAwait(false);

            CompleteNavigation(page, view.ViewModel, parameters, removed);
            return true;
        }

        public async Task<bool> NavigateWithClearingStackAsync<TViewModel>(int leaveFirstViewsCount, int leaveLastViewsCount, INavigationParameters navigationParameters, bool animated)
            where TViewModel : IViewModel
        {
            var parameters = Prepare(navigationParameters, NavigationMode.Push);
            var view = await OnMainThread(() => CreateAndBindView<TViewModel>()).ConfigureAwait(false);
            var page = AsPage(view);
            await NotifyNavigatingToAsync(page, view.ViewModel, parameters).ConfigureAwait(false);

            var removed = await OnMainThread(async () =>
            {
                var navigationPage = DetailNavigationPage;
                if (navigationPage == null)
                {
                    await MainPage.Navigation.PushModalAsync(page, animated);
                    return new List<Page>();
                }

                var removedPages = await PopAllModalPagesAsync().ConfigureAwait(true);

                // The first and the last views of the old stack are kept; the views between them
                // are removed, and the new view goes on top. For example, leaving one first view
                // of [A, B, C] gives [A, new].
                var oldStack = navigationPage.Navigation.NavigationStack.ToList();
                await navigationPage.PushAsync(page, animated);
                var first = Math.Max(leaveFirstViewsCount, 0);
                var last = Math.Max(oldStack.Count - Math.Max(leaveLastViewsCount, 0), first);
                for (var index = first; index < last; index++)
                {
                    navigationPage.Navigation.RemovePage(oldStack[index]);
                    removedPages.Add(oldStack[index]);
                }

                return removedPages;
            }).ConfigureAwait(false);

            CompleteNavigation(page, view.ViewModel, parameters, removed);
            return true;
        }

        public async Task<bool> ReplaceCurrentPageAsync<TViewModel>(INavigationParameters navigationParameters, bool animated) where TViewModel : IViewModel
        {
            var parameters = Prepare(navigationParameters, NavigationMode.Replace);
            var view = await OnMainThread(() => CreateAndBindView<TViewModel>()).ConfigureAwait(false);
            var page = AsPage(view);
            await NotifyNavigatingToAsync(page, view.ViewModel, parameters).ConfigureAwait(false);

            var removed = await OnMainThread(async () =>
            {
                var removedPages = new List<Page>();
                var navigation = MainPage.Navigation;
                var navigationPage = DetailNavigationPage;

                if (navigation.ModalStack.Count > 0)
                {
                    // Modal pages can only be taken from the top, so the old one goes first.
                    removedPages.Add(await navigation.PopModalAsync(false));
                    await navigation.PushModalAsync(page, animated);
                }
                else if (navigationPage != null && navigationPage.Navigation.NavigationStack.Count > 0)
                {
                    var current = navigationPage.CurrentPage;
                    await navigationPage.PushAsync(page, animated);
                    navigationPage.Navigation.RemovePage(current);
                    removedPages.Add(current);
                }
                else
                {
                    removedPages.AddRange(PagesOf(MainPage));
                    _mainPageProvider.MainPage = page;
                }

                return removedPages;
            }).ConfigureAwait(false);

            CompleteNavigation(page, view.ViewModel, parameters, removed);
            return true;
        }

        public async Task<bool> NavigateBackAsync(INavigationParameters navigationParameters, bool animated)
        {
            var parameters = Prepare(navigationParameters, NavigationMode.Back);
            var current = await OnMainThread(() => CurrentPage).ConfigureAwait(false);

            // A page with a history of its own steps back through it first.
            if (current is IPageLevelNavigation pageLevelNavigation
                && await OnMainThread(() => pageLevelNavigation.CanGoBack()).ConfigureAwait(false))
            {
                await OnMainThread(() => pageLevelNavigation.NavigateBack()).ConfigureAwait(false);
                return true;
            }

            if (current != null && !await current.CanNavigateAwayAsync(parameters).ConfigureAwait(false))
            {
                return false;
            }

            var result = await OnMainThread(async () =>
            {
                var navigation = MainPage?.Navigation;
                Page popped = null;

                // The modal stack is above the detail, so it is closed first.
                if (navigation != null && navigation.ModalStack.Count > 0)
                {
                    popped = await navigation.PopModalAsync(animated);
                }
                else
                {
                    var navigationPage = DetailNavigationPage;
                    if (navigationPage != null && navigationPage.Navigation.NavigationStack.Count > 1)
                    {
                        popped = await navigationPage.PopAsync(animated);
                    }
                }

                return (Popped: popped, Revealed: popped == null ? null : CurrentPage);
            }).ConfigureAwait(false);

            if (result.Popped == null)
            {
                return false;
            }

            // The page shown again is told OnNavigatingToAsync too: the parameters of a step back
            // (a picker's shouldReloadSection, a contact chosen) are read there.
            if (result.Revealed != null)
            {
                await NotifyNavigatingToAsync(result.Revealed, result.Revealed.BindingContext as IViewModel, parameters).ConfigureAwait(false);
            }

            CompleteNavigation(result.Revealed, result.Revealed?.BindingContext as IViewModel, parameters, new[] { result.Popped });
            return true;
        }

        public Task<bool> NavigateBackToAsync<TViewModel>(INavigationParameters navigationParameters, bool animated) where TViewModel : IViewModel
        {
            return GoBackToAsync(pages => LastIndexOf<TViewModel>(pages), navigationParameters, animated);
        }

        public async Task NavigateBackTo<TViewModel>() where TViewModel : IViewModel
        {
            if (!await NavigateBackToAsync<TViewModel>(null, true).ConfigureAwait(false))
            {
                throw new InvalidPageNavigationException($"{typeof(TViewModel).Name} is not on the navigation stack.");
            }
        }

        public async Task NavigateBefore<TViewModel>() where TViewModel : IViewModel
        {
            // Goes back to the page below the one of TViewModel, leaving that one too.
            var found = await GoBackToAsync(pages =>
            {
                var index = LastIndexOf<TViewModel>(pages);
                return index > 0 ? index - 1 : -1;
            }, null, true).ConfigureAwait(false);

            if (!found)
            {
                throw new InvalidPageNavigationException($"There is no page before {typeof(TViewModel).Name} on the navigation stack.");
            }
        }

        public async Task<bool> TryNavigateWebAsync(NavigationItem navigationItem)
        {
            var link = navigationItem?.Link;
            if (link == null)
            {
                return false;
            }

            string url;
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    url = link.Android;
                    break;
                case Device.iOS:
                    url = link.IOS;
                    break;
                case Device.UWP:
                    url = link.UWP;
                    break;
                default:
                    url = null;
                    break;
            }

            // The web address serves every platform that has no address of its own.
            if (string.IsNullOrWhiteSpace(url))
            {
                url = link.Web;
            }

            if (string.IsNullOrWhiteSpace(url))
            {
                return false;
            }

            try
            {
                await _deviceHelper.OpenUrl(url).ConfigureAwait(false);
                return true;
            }
            catch (Exception exception)
            {
                await _telemetryService.TrackError(exception).ConfigureAwait(false);
                return false;
            }
        }

        public void TryDisplayDialogWithContent<TViewModel>(string icon, string title, TViewModel viewModel)
            where TViewModel : IDialogViewModel
        {
            TryDisplayDialogWithContent(icon, title, viewModel, null);
        }

        public void TryDisplayDialogWithContent<TViewModel>(string icon, string title, TViewModel viewModel, Action onClose)
            where TViewModel : IDialogViewModel
        {
            RunOnMainThread(() =>
            {
                try
                {
                    IDialogView<TViewModel> dialogView;
                    using (var scope = AppContainer.Container.BeginLifetimeScope())
                    {
                        dialogView = scope.Resolve<IDialogView<TViewModel>>();
                    }

                    dialogView.ViewModel = viewModel;
                    var dialogPage = ShowDialog(dialogView, icon, title, viewModel);
                    lock (OpenDialogs)
                    {
                        OpenDialogs[dialogPage] = onClose ?? (() => { });
                    }

                    _telemetryService.TrackDialogEvent(viewModel, CurrentViewModel);
                }
                catch (Exception exception)
                {
                    _telemetryService.TrackError(exception);
                }
            });
        }

        public Task PopDialog()
        {
            return OnMainThread(async () =>
            {
                var stack = PopupNavigation.Instance.PopupStack;

                // A dialog this service opened wins over other popups, such as a busy spinner.
                PopupPage popup;
                lock (OpenDialogs)
                {
                    popup = stack.LastOrDefault(p => OpenDialogs.ContainsKey(p)) ?? stack.LastOrDefault();
                }

                if (popup == null)
                {
                    return;
                }

                await PopupNavigation.Instance.RemovePageAsync(popup);
                ReportDialogClosed(popup);
            });
        }

        /// <summary>
        /// The app closes the prompt dialog itself (the dialog asked for it); the close action
        /// given with the dialog is for the user closing it, so it is dropped and does not run.
        /// </summary>
        public Task ClosePromptDialog()
        {
            return OnMainThread(async () =>
            {
                // A dialog view that is a popup page itself (the date picker prompt) is closed the
                // same way as the prompt dialog that holds other dialog views.
                PopupPage prompt;
                lock (OpenDialogs)
                {
                    prompt = PopupNavigation.Instance.PopupStack.LastOrDefault(p => p is IPromptDialog || OpenDialogs.ContainsKey(p));
                }

                if (prompt == null)
                {
                    return;
                }

                lock (OpenDialogs)
                {
                    OpenDialogs.Remove(prompt);
                }

                await PopupNavigation.Instance.RemovePageAsync(prompt);
            });
        }

        #region Private Methods

        /// <summary>
        /// The parameters of a navigation (new ones when none are given) with its mode and the
        /// type of the view model it starts from.
        /// </summary>
        private INavigationParameters Prepare(INavigationParameters navigationParameters, NavigationMode navigationMode)
        {
            var parameters = navigationParameters ?? new NavigationParameters();
            parameters.NavigationMode = navigationMode;
            parameters.SourceType = CurrentViewModel?.GetType();
            return parameters;
        }

        private static Page AsPage<TViewModel>(IView<TViewModel> view) where TViewModel : IViewModel
        {
            return view as Page
                ?? throw new InvalidPageNavigationException($"The view registered for {typeof(TViewModel).Name} is not a page.");
        }

        /// <summary>
        /// The page shown for a page: the current page of a navigation page, the detail of a
        /// flyout, else the page itself.
        /// </summary>
        private static Page TopOf(Page page)
        {
            switch (page)
            {
                case NavigationPage navigationPage:
                    return navigationPage.CurrentPage == null ? navigationPage : TopOf(navigationPage.CurrentPage);
                case FlyoutPage flyoutPage:
                    return flyoutPage.Detail == null ? flyoutPage : TopOf(flyoutPage.Detail);
                default:
                    return page;
            }
        }

        /// <summary>
        /// A page with every page it holds, innermost first, for notifying and disposing.
        /// </summary>
        private static IList<Page> PagesOf(Page page)
        {
            var pages = new List<Page>();
            switch (page)
            {
                case null:
                    return pages;
                case NavigationPage navigationPage:
                    foreach (var child in navigationPage.Navigation.NavigationStack.Reverse())
                    {
                        pages.AddRange(PagesOf(child));
                    }

                    break;
                case FlyoutPage flyoutPage:
                    pages.AddRange(PagesOf(flyoutPage.Detail));
                    pages.AddRange(PagesOf(flyoutPage.Flyout));
                    break;
            }

            pages.Add(page);
            return pages;
        }

        private static int LastIndexOf<TViewModel>(IReadOnlyList<Page> pages)
        {
            for (var index = pages.Count - 1; index >= 0; index--)
            {
                if (pages[index]?.BindingContext is TViewModel)
                {
                    return index;
                }
            }

            return -1;
        }

        private async Task<List<Page>> PopAllModalPagesAsync()
        {
            var removed = new List<Page>();
            var navigation = MainPage.Navigation;
            while (navigation.ModalStack.Count > 0)
            {
                removed.Add(await navigation.PopModalAsync(false));
            }

            return removed;
        }

        /// <summary>
        /// Goes back to the page at the index chosen among the pages shown, bottom first: the
        /// detail's stack (or the main page) followed by the modal stack. Every page above it is
        /// removed. False when no page is chosen.
        /// </summary>
        private async Task<bool> GoBackToAsync(Func<IReadOnlyList<Page>, int> chooseTarget, INavigationParameters navigationParameters, bool animated)
        {
            var parameters = Prepare(navigationParameters, NavigationMode.Back);

            var result = await OnMainThread(async () =>
            {
                var navigation = MainPage.Navigation;
                var navigationPage = DetailNavigationPage;
                var basePages = navigationPage != null
                    ? navigationPage.Navigation.NavigationStack.ToList()
                    : new List<Page> { MainPage };
                var modalPages = navigation.ModalStack.ToList();
                var shown = basePages.Concat(modalPages).Select(TopOf).ToList();

                var target = chooseTarget(shown);
                if (target < 0)
                {
                    return (Target: (Page)null, Removed: new List<Page>());
                }

                var removed = new List<Page>();
                var modalsToKeep = Math.Max(target - basePages.Count + 1, 0);
                var pagesToRemove = navigationPage == null ? 0 : Math.Max(basePages.Count - target - 1, 0);

                while (navigation.ModalStack.Count > modalsToKeep)
                {
                    var lastPop = navigation.ModalStack.Count == modalsToKeep + 1 && pagesToRemove == 0;
                    removed.Add(await navigation.PopModalAsync(animated && lastPop));
                }

                if (pagesToRemove > 0)
                {
                    // The pages between are taken out first, so only one page is seen leaving.
                    foreach (var page in basePages.Skip(target + 1).Take(pagesToRemove - 1))
                    {
                        navigationPage.Navigation.RemovePage(page);
                        removed.Add(page);
                    }

                    removed.Add(await navigationPage.PopAsync(animated));
                }

                return (Target: shown[target], Removed: removed);
            }).ConfigureAwait(false);

            if (result.Target == null)
            {
                return false;
            }

            CompleteNavigation(result.Target, result.Target.BindingContext as IViewModel, parameters, result.Removed);
            return true;
        }

        private static async Task NotifyNavigatingToAsync(Page page, IViewModel viewModel, INavigationParameters parameters)
        {
            await page.OnNavigatingToAsync(parameters).ConfigureAwait(false);

            // A page whose view model is not its binding context (a flyout host keeps it on the
            // flyout) still has its view model told.
            if (viewModel is IOnNavigatingToAwareAsync aware && !ReferenceEquals(page.BindingContext, viewModel))
            {
                await aware.OnNavigatingToAsync(parameters).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Tracks the screen, then, on the main thread after the caller has the result, tells the
        /// removed pages that they were left and the shown page that it was reached, and disposes
        /// the removed pages. The navigation call is not held up by what the view models do on
        /// arrival, which may be a navigation of its own.
        /// </summary>
        private void CompleteNavigation(Page shownPage, IViewModel viewModel, INavigationParameters parameters, IEnumerable<Page> removedPages)
        {
            var removed = (removedPages ?? Enumerable.Empty<Page>()).Where(p => p != null && !ReferenceEquals(p, shownPage)).ToList();

            if (viewModel != null)
            {
                try
                {
                    _telemetryService.TrackScreenEvent(viewModel);
                }
                catch (Exception exception)
                {
                    _telemetryService.TrackError(exception);
                }
            }

            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    foreach (var page in removed)
                    {
                        await page.OnNavigatedFromAsync(parameters).ConfigureAwait(true);
                    }

                    if (shownPage != null)
                    {
                        var boundViewModel = shownPage.BindingContext; // before the page's own arrival work may leave and dispose it
                        await shownPage.OnNavigatedToAsync(parameters).ConfigureAwait(true);
                        if (viewModel is IOnNavigatedToAwareAsync aware && !ReferenceEquals(boundViewModel, viewModel))
                        {
                            await aware.OnNavigatedToAsync(parameters).ConfigureAwait(true);
                        }
                    }
                }
                catch (Exception exception)
                {
                    await _telemetryService.TrackError(exception).ConfigureAwait(true);
                }
                finally
                {
                    Device.BeginInvokeOnMainThread(() => DisposePages(removed));
                }
            });
        }

        private static void DisposePages(IEnumerable<Page> pages)
        {
            foreach (var page in pages)
            {
                // The view model is read before the page clears its binding context.
                var viewModel = page.BindingContext as IDisposable;
                (page as IDisposable)?.Dispose();
                viewModel?.Dispose();
            }
        }

        /// <summary>
        /// Puts the dialog on the popup stack and returns the popup page that holds it: a dialog
        /// view that is a prompt dialog or a popup page is shown as it is, any other view is
        /// placed inside the prompt dialog.
        /// </summary>
        private PopupPage ShowDialog<TViewModel>(IDialogView<TViewModel> dialogView, string icon, string title, TViewModel viewModel)
            where TViewModel : IDialogViewModel
        {
            if (dialogView is IPromptDialog prompt && dialogView is PopupPage promptPage)
            {
                prompt.DialogIcon = icon;
                prompt.DialogTitle = title;
                prompt.OnClosing -= OnDialogViewClosing;
                prompt.OnClosing += OnDialogViewClosing;
                prompt.ShowDialog();
                return promptPage;
            }

            // Dialogs that are popup pages (those marked IPopupNavigationPage and the other
            // popup views) go onto the popup stack themselves.
            if (dialogView is PopupPage popupPage)
            {
                popupPage.Disappearing -= OnDialogViewClosing;
                popupPage.Disappearing += OnDialogViewClosing;
                _ = PopupNavigation.Instance.TryPushAsync(popupPage);
                return popupPage;
            }

            View content;
            if (dialogView is ContentPage contentPage)
            {
                // The content moves into the prompt dialog; it keeps the dialog's view model.
                content = contentPage.Content;
                contentPage.Content = null;
            }
            else
            {
                content = dialogView as View
                    ?? throw new InvalidPageNavigationException($"The dialog view for {typeof(TViewModel).Name} has no content to show.");
            }

            content.BindingContext = viewModel;
            _promptDialog.DialogContent = content;
            _promptDialog.DialogIcon = icon;
            _promptDialog.DialogTitle = title;

            var promptDialogPage = (PopupPage)_promptDialog;
            promptDialogPage.BindingContext = viewModel;
            _promptDialog.ShowDialog();
            return promptDialogPage;
        }

        private static void OnDialogViewClosing(object sender, EventArgs e) => ReportDialogClosed(sender as Page);

        /// <summary>
        /// Runs the close callback of the dialog once, whether the user closed it or it was popped.
        /// </summary>
        private static void ReportDialogClosed(Page dialogPage)
        {
            if (dialogPage == null)
            {
                return;
            }

            Action onClose;
            lock (OpenDialogs)
            {
                if (!OpenDialogs.TryGetValue(dialogPage, out onClose))
                {
                    return;
                }

                OpenDialogs.Remove(dialogPage);
            }

            onClose();
        }

        private static void RunOnMainThread(Action action)
        {
            if (Device.IsInvokeRequired)
            {
                Device.BeginInvokeOnMainThread(action);
            }
            else
            {
                action();
            }
        }

        private static Task<T> OnMainThread<T>(Func<T> func) => Device.InvokeOnMainThreadAsync(func);

        private static Task OnMainThread(Action action) => Device.InvokeOnMainThreadAsync(action);

        private static Task OnMainThread(Func<Task> func) => Device.InvokeOnMainThreadAsync(func);

        private static Task<T> OnMainThread<T>(Func<Task<T>> func) => Device.InvokeOnMainThreadAsync(func);

        #endregion
    }
}
