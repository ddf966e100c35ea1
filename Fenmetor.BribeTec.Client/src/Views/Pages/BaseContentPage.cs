/*
 * Wraps each derived page's content in a shared BaseView frame, which holds a loading strip and a
 * collapsible message bar. Bindable properties drive that frame: IsBusy shows or hides the strip,
 * IsBlocked pushes or pops a modal activity popup, and NetworkConnectionEnabled shows an offline
 * banner or collapses it. When the page appears, the view model's Category is turned into app-wide
 * color resources, and appearing, disappearing and navigating-away are forwarded to the view
 * model. Calendar popups are built per bound field and cached for reuse. UI changes are posted to
 * the main thread, so the property callbacks may fire from any thread.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Fenmetor.BribeTec.Client.Converters;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Extensions;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Client.Views.CustomControls.Calendar;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using XamForms.Controls;
using Application = Xamarin.Forms.Application;

namespace Fenmetor.BribeTec.Client.Views.Pages
{
    public class BaseContentPage : DisposableContentPage, INavigationController
    {
        /// <summary>
        /// Only a non-null value is applied. The view is placed inside baseView, and baseView's
        /// content then becomes the page's Content, so derived pages set this property instead of
        /// Content.
        /// </summary>
        public static readonly BindableProperty ViewContentProperty = BindableProperty.Create("ViewContent",
            typeof(View),
            typeof(BaseContentPage),
            null, BindingMode.OneWay, null, ViewContentPropertyChanged);

        public View ViewContent
        {
            get => (View) GetValue(ViewContentProperty);
            set => SetValue(ViewContentProperty, value);
        }

        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create("IsBusy", typeof(bool), typeof(BaseContentPage),
            false, BindingMode.OneWay, null, OnIsBusyChanged);

        public static readonly BindableProperty IsBlockedProperty = BindableProperty.Create("IsBlocked", typeof(bool), typeof(BaseContentPage),
            false, BindingMode.OneWay, null, OnIsBlockedChanged);

        public static readonly BindableProperty NetworkConnectionEnabledProperty = BindableProperty.Create("NetworkConnectionEnabled",
            typeof(bool), typeof(BaseContentPage),
            true, BindingMode.OneWay, null, NetworkAvailabilityChanged);

        public bool NetworkConnectionEnabled
        {
            get => (bool) GetValue(NetworkConnectionEnabledProperty);
            set => SetValue(NetworkConnectionEnabledProperty, value);
        }

        public bool IsBlocked
        {
            get => (bool) GetValue(IsBlockedProperty);
            set => SetValue(IsBlockedProperty, value);
        }

        private static void ViewContentPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue != null)
            {
                var page = bindable as BaseContentPage;
                // The cast gives null if bindable is not a BaseContentPage, and the next access
                // would then throw.
                page.baseView.ViewContent.Content = newValue as View;
                page.Content = page.baseView.Content;
            }
        }

        protected void ShowLoading()
        {
            // The strip color comes from the view model's Category, so with no view model nothing
            // is shown.
            if (BaseViewModel == null) return;

            Device.BeginInvokeOnMainThread(() =>
            {
                var converter = new CategoryToColorConverter();
                var color = (Color) converter.Convert(BaseViewModel.Category, typeof(Color), null,
                    System.Globalization.CultureInfo.CurrentCulture);

                var activityIndicator = new LinearActivityIndicator();

                try
                {
                    if (Device.RuntimePlatform == Device.UWP)
                    {
                        activityIndicator.TrackColor = color.AddLuminosity(-0.05).MultiplyAlpha(0.2);
                        activityIndicator.IndicatorColor = color.AddLuminosity(-0.1);
                    }
                    else
                    {
                        activityIndicator.TrackColor = color.WithLuminosity(.75).MultiplyAlpha(0.8);
                        activityIndicator.IndicatorColor = color.AddLuminosity(-0.05);
                    }
                }
                catch (Exception exception)
                {
                    // If any color step throws, the strip falls back to a white track with the
                    // unmodified category color.
                    activityIndicator.TrackColor = Color.White;
                    activityIndicator.IndicatorColor = color;
                }

                if (Device.RuntimePlatform == Device.iOS)
                    activityIndicator.HeightRequest = 6;
                else if (Device.RuntimePlatform == Device.Android)
                    activityIndicator.Margin = new Thickness(0, -6, 0, 0);

                activityIndicator.AutomationId = "LoadingActivityIndicatorId";

                // Assigning the container's content replaces any earlier indicator, so repeated
                // calls do not stack strips.
                baseView.ActivityIndicatorContainer.Content = activityIndicator;
            });
        }

        protected void HideLoading()
        {
            Device.BeginInvokeOnMainThread(() => { baseView.ActivityIndicatorContainer.Content = null; });
        }

        protected async Task ShowLoadingModal()
        {
            await PopupNavigation.Instance.PushAsync(new CustomControls.ActivityIndicator()).ConfigureAwait(false);
        }

        protected async Task HideLoadingModal()
        {
            var currentPopup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            // Pops only when the topmost popup is the activity indicator, so another popup such as
            // a calendar on top is never closed by this.
            if (currentPopup != null && currentPopup.GetType() == typeof(CustomControls.ActivityIndicator))
            {
                await PopupNavigation.Instance.PopAsync(true).ConfigureAwait(false);
            }
        }

        private static void OnIsBusyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue == oldValue) return;

            if (bindable as BaseContentPage is BaseContentPage page)
            {
                if ((bool) newValue)
                {
                    page.ShowLoading();
                }
                else
                {
                    page.HideLoading();
                }
            }
        }

        private static void OnIsBlockedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue == oldValue) return;

            if (bindable as BaseContentPage is BaseContentPage page)
            {
                if ((bool) newValue)
                {
                    // The returned task is not awaited, so the push or pop finishes after this
                    // callback returns.
                    page.ShowLoadingModal();
                }
                else
                {
                    page.HideLoadingModal();
                }
            }
        }

        private static void NetworkAvailabilityChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is BaseContentPage page)
            {
                // Going offline shows the banner each time this callback runs with false. Coming
                // back online only collapses the bar when it is currently visible.
                if (!(bool) newValue)
                {
                    page.ShowMessage("There is no internet connection at the moment", Color.DarkRed);
                }
                else
                {
                    if (newValue != oldValue)
                    {
                        if (page.baseView.Offset.IsVisible)
                        {
                            page.HideOffset();
                        }
                    }
                }
            }
        }

        protected void ShowMessage(string message, Color backgroundColor)
        {
            // The bar is made visible first, then the 25-unit message fades in over 350 ms while
            // the bar's height grows to 25 over 250 ms. Both animations run together.
            Device.BeginInvokeOnMainThread(async () =>
            {
                baseView.Offset.Content = new Message(message)
                {
                    HeightRequest = 25
                };
                baseView.Offset.BackgroundColor = backgroundColor;
                baseView.Offset.IsVisible = true;

                await Task.WhenAll(
                    baseView.Offset.Content.FadeTo(1, 350, Easing.CubicInOut),
                    baseView.Offset.AnimateHeight(baseView.Offset.Content.HeightRequest, 250, Easing.SpringOut)
                ).ConfigureAwait(false);
            });
        }

        protected void HideOffset()
        {
            // Pages on an Unsupported idiom skip hiding entirely.
            if (Device.Idiom == TargetIdiom.Unsupported)
                return;

            if (baseView?.Offset?.Content != null)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var fadeTask = baseView?.Offset?.Content?.FadeTo(0, 250, Easing.CubicInOut);
                    var heightTask = baseView?.Offset?.AnimateHeight(0, 250, Easing.SpringOut);
                    // The bar is hidden and cleared only after both the fade and the height
                    // collapse complete. If either task could not be created, the bar is left as
                    // it is.
                    if (fadeTask != null && heightTask != null)
                    {
                        await Task.WhenAll(fadeTask, heightTask);
                        baseView.Offset.IsVisible = false;
                        baseView.Offset.BackgroundColor = Color.Transparent;
                        baseView.Offset.Content = null;
                    }
                });
            }
        }

        /// <summary>
        /// Maps a binding path to the calendar popup built for it. Each field keeps at most one
        /// page, and a later initialization replaces it.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, CalendarPage> _calendarPickers =
            new System.Collections.Generic.Dictionary<string, CalendarPage>();

        /// <summary>
        /// Created at field initialization, before the constructor body runs, so ViewContent can be
        /// assigned as soon as the page exists.
        /// </summary>
        private readonly BaseView baseView = new BaseView();

        /// <summary>
        /// The provider must be non-null, because both services are read from it immediately.
        /// </summary>
        public BaseContentPage(IBaseViewServiceProvider baseViewServiceProvider)
        {
            _statusBarColorHelper = baseViewServiceProvider.StatusBarColorHelper;
            _navigationService = baseViewServiceProvider.NavigationService;
        }

        private readonly IStatusBarColorHelper _statusBarColorHelper;
        private readonly INavigationService _navigationService;

        public BaseViewModel BaseViewModel => BindingContext as BaseViewModel;

        /// <summary>
        /// Hides the inherited property: assigning through a BaseContentPage reference also pushes
        /// the value onto the current Content. Assigning through a base-typed reference skips that
        /// extra step.
        /// </summary>
        public new object BindingContext
        {
            get => base.BindingContext;
            set
            {
                base.BindingContext = value;
                if (Content != null)
                {
                    Content.BindingContext = value;
                }
            }
        }

        public async Task CallNavigateBackAsync() => await _navigationService.NavigateBackAsync().ConfigureAwait(false);

        /// <summary>
        /// The content's context is cleared before the base call, which then clears the page's own
        /// context and marks the page disposed.
        /// </summary>
        public override void Dispose()
        {
            if (Content != null)
            {
                Content.BindingContext = null;
            }

            base.Dispose();
        }

        /// <summary>
        /// Navigation is allowed (true) unless the view model implements IPageLifeCycleEvents and
        /// is not disabled, in which case its answer decides.
        /// </summary>
        async Task<bool> INavigationController.OnNavigatingAway()
        {
            var pageLifecycleEventsPage = BaseViewModel as IPageLifeCycleEvents;
            if (pageLifecycleEventsPage != null &&
               !BaseViewModel.IsDisabled)
            {
                return await pageLifecycleEventsPage.OnNavigatingAway();
            }

            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (BaseViewModel != null)
            {
                // The three converters map the same Category to the primary, toolbar and divider
                // colors.
                var converter = new CategoryToColorConverter();
                var toolbarBackgroundColorConverter = new CategoryToToolbarBackgroundColorConverter();
                var lineBackgroundColorConverter = new CategoryToLineBackgroundColorConverter();

                var color = (Color) converter.Convert(BaseViewModel.Category, typeof(Color), null,
                    System.Globalization.CultureInfo.CurrentCulture);

                var toolbarColor = (Color) toolbarBackgroundColorConverter.Convert(BaseViewModel.Category, typeof(Color), null,
                    System.Globalization.CultureInfo.CurrentCulture);

                var lineColor = (Color) lineBackgroundColorConverter.Convert(BaseViewModel.Category, typeof(Color), null,
                    System.Globalization.CultureInfo.CurrentCulture);

                // Stored as application resources so that every dynamic-resource reference, such
                // as a calendar's selected background, recolors when another category page
                // appears.
                Application.Current.Resources["Primary"] = color;
                Application.Current.Resources["ToolbarBackgroundColor"] = toolbarColor;
                Application.Current.Resources["ContextLineColor"] = lineColor;

                FlowDirection = FlowDirection.LeftToRight;

                // The status bar gets the primary color darkened by 0.01 luminosity.
                _statusBarColorHelper.ChangeStatusBarColor(color.AddLuminosity(-0.01));

                // The cast requires the view model to implement IPageLifeCycleEvents; otherwise it
                // throws.
                if (BaseViewModel != null && !BaseViewModel.IsDisabled)
                {
                    ((IPageLifeCycleEvents) BaseViewModel).OnAppearing();
                }

                if (Device.Idiom == TargetIdiom.Tablet)
                {
                    // A one-shot 50 ms timer forces a layout pass on tablets. Returning false
                    // stops the timer after the first tick.
                    Device.StartTimer(TimeSpan.FromMilliseconds(50), () =>
                    {
                        ForceLayout();
                        return false;
                    });
                }

                // The flag is reset after the check above, so a disabled view model misses this
                // appearing callback but receives the next one.
                BaseViewModel.IsDisabled = false;

                var iOsSafeAreaInsets = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(
                    Application.Current.MainPage.On<Xamarin.Forms.PlatformConfiguration.iOS>());

                // The insets are stored only when there is a bottom inset, so any earlier value in
                // the resource remains otherwise.
                if (iOsSafeAreaInsets.Bottom > 0)
                {
                    Application.Current.Resources["IosSafeAreaMargin"] = iOsSafeAreaInsets;
                }
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (BaseViewModel != null)
            {
                ((IPageLifeCycleEvents) BaseViewModel).OnDisappearing();
            }
        }

        protected CalendarPage InitializeCalendarForField(string fieldName)
        {
            // Single-date selection on the page's own binding context, so the calendar reads and
            // writes the view model's property named by fieldName.
            var calendar = new CustomCalendar
            {
                MultiSelectDates = false,
                BindingContext = BindingContext
            };

            calendar.SelectedDates.Clear();
            calendar.SetBinding(Calendar.SelectedDateProperty, fieldName);
            // Follows the "Primary" resource, so the selection color tracks the category set in
            // OnAppearing.
            calendar.SetDynamicResource(Calendar.SelectedBackgroundColorProperty, "Primary");
            // An empty list leaves no days marked as weekend.
            calendar.WeekendDays = new System.Collections.Generic.List<DayOfWeek>();

            var page = new CalendarPage(calendar);

            if (!_calendarPickers.ContainsKey(fieldName))
            {
                _calendarPickers.Add(fieldName, page);
            }
            else
            {
                _calendarPickers[fieldName] = page;
            }

            return page;
        }

        protected async Task ShowDialog(string propertyName)
        {
            // Builds the calendar lazily on first request; later calls reuse the cached page.
            if (!_calendarPickers.ContainsKey(propertyName))
            {
                InitializeCalendarForField(propertyName);
            }

            await PopupNavigation.Instance.TryPushAsync(_calendarPickers[propertyName]).ConfigureAwait(false);
        }
    }
}
