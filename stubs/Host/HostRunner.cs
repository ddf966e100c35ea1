// Host stand-in (the missing phone head): starts the real App as a device does and plays the
// parts of the platform that the app relies on. It installs the platform services, hands
// Xamarin.Auth a browser (GET the sign-in page, stop at the app's redirect address), creates the
// App on its main thread, sends Start and Appearing/Disappearing where a renderer would, marks
// pages as rendered so alerts reach it, and answers alerts, action sheets and the device-type
// picker the way a user's first choice would. Everything the app shows is printed ("page:",
// "alert:", "toast:", "open:") and kept in Lines. Tests use it as a library.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Autofac;
using Fenmetor.BribeTec.Client;
using Fenmetor.BribeTec.Client.Core.AppStart;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.ViewModels;
using Fenmetor.BribeTec.Common.Services;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Auth;
using Xamarin.Auth.Presenters;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Fenmetor.BribeTec.Host
{
    public sealed class HostOptions
    {
        /// <summary>The server the app talks to (api and sign-in); null keeps the address of the app's settings.</summary>
        public string BaseUrl { get; set; }

        /// <summary>The app's data folder (its databases); null is a new empty folder. A folder without databases is a new install.</summary>
        public string DataFolder { get; set; }

        /// <summary>The device type chosen in the picker; null leaves the picker open.</summary>
        public DeviceType? DeviceChoice { get; set; } = DeviceType.Computer;

        /// <summary>The account typed on the sign-in page (sent as login_hint); null is the sign-in service's default.</summary>
        public string SignInAs { get; set; }

        /// <summary>Settings laid over the app's settings file.</summary>
        public Dictionary<string, string> Settings { get; } = new Dictionary<string, string>();

        /// <summary>The files the user names to the file picker, taken in order (one a pick).</summary>
        public ConcurrentQueue<string> Files { get; } = new ConcurrentQueue<string>();

        /// <summary>Whether printed lines also go to the console.</summary>
        public bool Echo { get; set; } = true;
    }

    public sealed class HostRunner : IDisposable
    {
        private readonly List<string> _lines = new List<string>();
        private readonly HashSet<Page> _shown = new HashSet<Page>();
        private readonly HashSet<Page> _hooked = new HashSet<Page>();
        private readonly TaskCompletionSource<string> _closed = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        private int _openedSeen;
        private Page _leavingMainPage;
        private IPlatformServices _previousPlatformServices;

        private HostRunner(HostOptions options)
        {
            Options = options;
            MainThread = new MainThread(e => Print($"error: {e.GetType().Name}: {e.Message}"));
        }

        public HostOptions Options { get; }

        public MainThread MainThread { get; }

        public App App { get; private set; }

        /// <summary>Everything printed so far, in order.</summary>
        public IReadOnlyList<string> Lines
        {
            get { lock (_lines) return _lines.ToList(); }
        }

        /// <summary>Completes (with the reason) when the app closes itself or the host is stopped.</summary>
        public Task<string> Closed => _closed.Task;

        public bool IsClosed => _closed.Task.IsCompleted;

        /// <summary>Answers an alert (true = accept); null answers as a user's first choice (accept when offered).</summary>
        public Func<AlertArguments, bool?> AlertAnswer { get; set; }

        /// <summary>Answers an action sheet with a button; null answers with the first choice.</summary>
        public Func<ActionSheetArguments, string> ActionSheetAnswer { get; set; }

        public Page MainPage => Invoke(() => App?.MainPage);

        /// <summary>The page on top: the last modal page, else the detail's (or main page's) current page.</summary>
        public Page CurrentPage => Invoke(() => Top(App?.MainPage?.Navigation.ModalStack.LastOrDefault() ?? App?.MainPage));

        public object CurrentViewModel => Invoke(() => CurrentPage?.BindingContext);

        public IReadOnlyList<PopupPage> Popups => Invoke(() => PopupNavigation.Instance.PopupStack.ToList());

        /// <summary>The flyout menu's view model once the signed-in shell is the main page.</summary>
        public CategoryListViewModel Menu => Invoke(() => (App?.MainPage as FlyoutPage)?.Flyout?.BindingContext as CategoryListViewModel);

        public static HostRunner Start(string baseUrl, string dataFolder = null) =>
            Start(new HostOptions { BaseUrl = baseUrl, DataFolder = dataFolder });

        public static HostRunner Start(HostOptions options)
        {
            options.DataFolder ??= Path.Combine(Path.GetTempPath(), "bribetec-host-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(options.DataFolder);
            var host = new HostRunner(options);
            host.MainThread.Invoke(host.StartOnMainThread);
            return host;
        }

        public T Invoke<T>(Func<T> func) => MainThread.Invoke(func);

        public void Invoke(Action action) => MainThread.Invoke(action);

        /// <summary>Runs async work on the main thread (as a tap does) and waits for it to finish (not from the main thread).</summary>
        public void Run(Func<Task> work) => MainThread.Invoke(work).GetAwaiter().GetResult();

        public T Resolve<T>() => AppContainer.Container.Resolve<T>();

        /// <summary>
        /// Lets the main thread run until the condition (checked on it) holds or the time is up;
        /// whether it holds.
        /// </summary>
        public bool Pump(Func<bool> condition, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (true)
            {
                if (Invoke(() => { try { return condition(); } catch (Exception) { return false; } }))
                {
                    return true;
                }

                if (DateTime.UtcNow > end || IsClosed)
                {
                    return false;
                }

                Task.Delay(20).Wait();
            }
        }

        /// <summary>Lets the main thread run for a while.</summary>
        public void Pump(TimeSpan duration) => Pump(() => false, duration);

        /// <summary>Waits for the signed-in shell with its whole menu (Settings and Log Out are added last).</summary>
        public bool WaitForMainMenu(TimeSpan timeout) => Pump(() => Menu?.SettingsItems != null && Menu.MenuItems != null, timeout);

        /// <summary>"Home | Customer, Centre, Personal | Settings, Log out": the menu as the flyout shows it (titles translated).</summary>
        public string DescribeMenu() => Invoke(() => Menu == null ? null : string.Join(" | ",
            Menu.MenuItems.Select(g => string.Join(", ", g.Select(c => Resolve<ITranslator>().Translate(c.Title))))
                .Concat(new[] { string.Join(", ", Menu.SettingsItems?.Select(c => Resolve<ITranslator>().Translate(c.Title)) ?? Enumerable.Empty<string>()) })));

        public void Print(string line)
        {
            lock (_lines)
            {
                _lines.Add(line);
            }

            if (Options.Echo)
            {
                Console.WriteLine(line);
            }
        }

        public void Close(string reason)
        {
            if (_closed.TrySetResult(reason))
            {
                Print($"closed: {reason}");
            }
        }

        /// <summary>
        /// Closes the app's host: the main thread stops and the shared Forms state is put back
        /// (popups still open closed, message subscriptions of this app's view models cleared, the earlier
        /// platform services restored).
        /// </summary>
        public void Dispose()
        {
            Close("host stopped");
            try
            {
                Invoke(() =>
                {
                    PopupNavigation.Instance.Pushed -= OnPopupPushed;
                    foreach (var popup in PopupNavigation.Instance.PopupStack.Reverse().ToList())
                    {
                        PopupNavigation.Instance.RemovePageAsync(popup, false);
                    }

                    MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
                    MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
                    typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance)
                        ?.Invoke(MessagingCenter.Instance, null);
                    OAuthLoginPresenter.PlatformLogin = null;
                    Application.ClearCurrent();
                    if (_previousPlatformServices != null)
                    {
                        Device.PlatformServices = _previousPlatformServices;
                    }
                });
            }
            finally
            {
                MainThread.Stop();
            }
        }

        private void StartOnMainThread()
        {
            // A new data folder is a new install: no preferences of an earlier one.
            if (!Directory.EnumerateFiles(Options.DataFolder, "*.db3").Any())
            {
                Xamarin.Essentials.Preferences.Clear();
            }

            _openedSeen = Xamarin.Essentials.Launcher.Opened.Count;
            try { _previousPlatformServices = Device.PlatformServices; } catch (Exception) { } // none before: Forms not started
            Device.PlatformServices = new HostPlatformServices(MainThread, () => Close("Forms quit the app"), uri => Print($"open: {uri}"));
            Device.SetIdiom(TargetIdiom.Tablet);
            Device.Info = new HostDeviceInfo();
            DependencyService.Register<ISystemResourcesProvider, HostSystemResources>();
            DependencyService.RegisterSingleton<IPopupPlatform>(new HostPopupPlatform());
            OAuthLoginPresenter.PlatformLogin = SignInAsync;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, OnAlert);
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, OnActionSheet);
            PopupNavigation.Instance.Pushed += OnPopupPushed;
            MainThread.StartTimer(TimeSpan.FromMilliseconds(50), RecordOpenedAddresses);

            App = new App(new HostAppSetup(this));
            App.ModalPushed += (s, e) =>
            {
                var stack = App.MainPage.Navigation.ModalStack;
                Disappear(stack.Count > 1 ? stack[stack.Count - 2] : App.MainPage);
                Appear(e.Modal);
            };
            App.ModalPopped += (s, e) =>
            {
                Disappear(e.Modal);
                Appear(App.MainPage.Navigation.ModalStack.LastOrDefault() ?? App.MainPage);
            };
            App.PropertyChanging += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) _leavingMainPage = App.MainPage; };
            App.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                {
                    Disappear(_leavingMainPage);
                    Appear(App.MainPage);
                }
            };

            App.SendStart();
            Appear(App.MainPage);
        }

        /// <summary>What a renderer does when a page comes on screen; containers show their current pages.</summary>
        private void Appear(Page page)
        {
            if (page == null || _shown.Contains(page))
            {
                return;
            }

            _shown.Add(page);
            page.IsPlatformEnabled = true;
            Hook(page);
            if (!(page is NavigationPage))
            {
                Print($"page: {page.GetType().Name}");
            }

            page.SendAppearing();
            switch (page)
            {
                case FlyoutPage flyoutPage:
                    Appear(flyoutPage.Flyout);
                    Appear(flyoutPage.Detail);
                    break;
                case NavigationPage navigationPage:
                    Appear(navigationPage.CurrentPage);
                    break;
            }

            if (page.BindingContext is DeviceTypePickerViewModel picker && Options.DeviceChoice is DeviceType choice)
            {
                AsUser(() => page.Navigation.ModalStack.Contains(page) || App.MainPage == page, () =>
                {
                    Print($"choose: {choice}");
                    picker.SelectedDeviceType = picker.DeviceTypes.First(c => c.DeviceType == choice);
                });
            }
        }

        private void Disappear(Page page)
        {
            if (page == null || !_shown.Remove(page))
            {
                return;
            }

            switch (page)
            {
                case FlyoutPage flyoutPage:
                    Disappear(flyoutPage.Detail);
                    Disappear(flyoutPage.Flyout);
                    break;
                case NavigationPage navigationPage:
                    Disappear(navigationPage.CurrentPage);
                    break;
            }

            page.SendDisappearing();
        }

        /// <summary>Follows a container's page changes while it is on screen.</summary>
        private void Hook(Page page)
        {
            if (!_hooked.Add(page))
            {
                return;
            }

            if (page is FlyoutPage flyoutPage)
            {
                Page leaving = null;
                flyoutPage.PropertyChanging += (s, e) =>
                {
                    if (e.PropertyName == nameof(FlyoutPage.Detail) || e.PropertyName == nameof(FlyoutPage.Flyout))
                    {
                        leaving = e.PropertyName == nameof(FlyoutPage.Detail) ? flyoutPage.Detail : flyoutPage.Flyout;
                    }
                };
                flyoutPage.PropertyChanged += (s, e) =>
                {
                    if ((e.PropertyName == nameof(FlyoutPage.Detail) || e.PropertyName == nameof(FlyoutPage.Flyout)) && _shown.Contains(flyoutPage))
                    {
                        OnMain(() =>
                        {
                            Disappear(leaving);
                            Appear(e.PropertyName == nameof(FlyoutPage.Detail) ? flyoutPage.Detail : flyoutPage.Flyout);
                        });
                    }
                };
            }
            else if (page is NavigationPage navigationPage)
            {
                navigationPage.Pushed += (s, e) => OnMain(() =>
                {
                    if (_shown.Contains(navigationPage))
                    {
                        var stack = navigationPage.Navigation.NavigationStack;
                        Disappear(stack.Count > 1 ? stack[stack.Count - 2] : null);
                        Appear(e.Page);
                    }
                });
                navigationPage.Popped += (s, e) => OnMain(() =>
                {
                    if (_shown.Contains(navigationPage))
                    {
                        Disappear(e.Page);
                        Appear(navigationPage.CurrentPage);
                    }
                });
                navigationPage.PoppedToRoot += (s, e) => OnMain(() =>
                {
                    if (_shown.Contains(navigationPage))
                    {
                        foreach (var popped in (e as PoppedToRootEventArgs)?.PoppedPages ?? Enumerable.Empty<Page>())
                        {
                            Disappear(popped);
                        }

                        Appear(navigationPage.CurrentPage);
                    }
                });
            }
        }

        private void OnPopupPushed(object sender, PopupPage page) => OnMain(() =>
        {
            // The popup stand-in raises the popup's Appearing itself.
            page.IsPlatformEnabled = true;
            Print($"page: {page.GetType().Name}");
        });

        private void OnAlert(Page page, AlertArguments args)
        {
            Print($"alert: {args.Title} | {args.Message}");
            var answer = AlertAnswer?.Invoke(args) ?? args.Accept != null;
            AsUser(() => true, () => args.SetResult(answer));
        }

        private void OnActionSheet(Page page, ActionSheetArguments args)
        {
            var buttons = (args.Buttons ?? Enumerable.Empty<string>()).ToList();
            Print($"sheet: {args.Title} | {string.Join(", ", buttons)}");
            var answer = ActionSheetAnswer?.Invoke(args) ?? buttons.FirstOrDefault() ?? args.Destruction ?? args.Cancel;
            AsUser(() => true, () => args.SetResult(answer));
        }

        /// <summary>
        /// The sign-in browser: opens the authorize page (following the sign-in service's own
        /// redirects, with its cookies) and stops at the app's redirect address, which it reports
        /// to the authenticator; any other page stays on screen for the user.
        /// </summary>
        private async Task SignInAsync(Authenticator authenticator)
        {
            var web = (WebAuthenticator)authenticator;
            var redirect = (web as OAuth2Authenticator)?.RedirectUrl;
            var url = await web.GetInitialUrlAsync();
            if (Options.SignInAs != null)
            {
                url = new Uri(url.AbsoluteUri + "&login_hint=" + Uri.EscapeDataString(Options.SignInAs));
            }

            using (var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = WebAuthenticator.Cookies }))
            {
                for (var hop = 0; hop < 10; hop++)
                {
                    using (var response = await browser.GetAsync(url))
                    {
                        if (response.Headers.Location == null)
                        {
                            Print($"sign-in page: {(int)response.StatusCode} {url.GetLeftPart(UriPartial.Path)}");
                            web.OnPageLoaded(url);
                            return;
                        }

                        url = new Uri(url, response.Headers.Location);
                    }

                    if (redirect == null || (url.Authority == redirect.Authority && url.AbsolutePath == redirect.AbsolutePath))
                    {
                        if (WebEx.FormDecode(url.Query).TryGetValue("error", out var error))
                        {
                            Print($"sign-in: {error} {(WebEx.FormDecode(url.Query).TryGetValue("error_description", out var why) ? why : null)}");
                        }

                        web.OnPageLoaded(url);
                        return;
                    }
                }
            }
        }

        /// <summary>A user acts once the screen has settled (the main thread idle for a moment).</summary>
        private void AsUser(Func<bool> stillShown, Action act)
        {
            MainThread.StartTimer(TimeSpan.FromMilliseconds(50), () =>
            {
                if (MainThread.IdleFor < TimeSpan.FromMilliseconds(150))
                {
                    return !IsClosed;
                }

                if (stillShown())
                {
                    act();
                }

                return false;
            });
        }

        private bool RecordOpenedAddresses()
        {
            // Xamarin.Essentials' Launcher stand-in prints what it opens; keep it in Lines too.
            var opened = Xamarin.Essentials.Launcher.Opened;
            lock (opened)
            {
                for (; _openedSeen < opened.Count; _openedSeen++)
                {
                    lock (_lines)
                    {
                        _lines.Add($"open: {opened[_openedSeen]}");
                    }
                }
            }

            return !IsClosed;
        }

        private void OnMain(Action action)
        {
            if (MainThread.IsCurrent)
            {
                action();
            }
            else
            {
                MainThread.Post(action);
            }
        }

        private static Page Top(Page page)
        {
            switch (page)
            {
                case NavigationPage navigationPage:
                    return navigationPage.CurrentPage == null ? page : Top(navigationPage.CurrentPage);
                case FlyoutPage flyoutPage:
                    return flyoutPage.Detail == null ? page : Top(flyoutPage.Detail);
                default:
                    return page;
            }
        }
    }
}
