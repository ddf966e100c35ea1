// Stand-in for the Rg.Plugins.Popup package (not served here): popup pages on a stack of their
// own above the app's pages. The members the app calls only. Pushing a page raises its appearing
// animation hooks and Appearing; popping raises the disappearing hooks and Disappearing. A
// platform would also draw the page; the host stand-in prints it instead.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        event EventHandler<PopupPage> Pushed;

        event EventHandler<PopupPage> Popped;

        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);

        Task RemovePageAsync(PopupPage page, bool animate = true);
    }

    /// <summary>The platform half, which the host registers in DependencyService.</summary>
    public interface IPopupPlatform
    {
        bool IsSystemAnimationEnabled { get; }
    }

    public interface IPopupAnimation
    {
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupStackNavigation();

        public static Task PushAsync(PopupPage page, bool animate = true) => Instance.PushAsync(page, animate);

        public static Task PopAsync(bool animate = true) => Instance.PopAsync(animate);

        private class PopupStackNavigation : IPopupNavigation
        {
            private readonly List<PopupPage> _stack = new List<PopupPage>();

            public event EventHandler<PopupPage> Pushed;

            public event EventHandler<PopupPage> Popped;

            public IReadOnlyList<PopupPage> PopupStack => _stack.AsReadOnly();

            public Task PushAsync(PopupPage page, bool animate = true)
            {
                if (_stack.Contains(page))
                {
                    throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before pushing it again");
                }

                _stack.Add(page);
                page.Parent = Application.Current;
                page.SendAppearingAnimationBegin();
                page.SendAppearing();
                page.SendAppearingAnimationEnd();
                Pushed?.Invoke(this, page);
                return Task.CompletedTask;
            }

            public Task PopAsync(bool animate = true)
            {
                if (_stack.Count == 0)
                {
                    throw new IndexOutOfRangeException("No Page in PopupStack");
                }

                return RemovePageAsync(_stack[_stack.Count - 1], animate);
            }

            public Task RemovePageAsync(PopupPage page, bool animate = true)
            {
                if (!_stack.Remove(page))
                {
                    throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
                }

                page.SendDisappearingAnimationBegin();
                page.SendDisappearing();
                page.SendDisappearingAnimationEnd();
                page.Parent = null;
                Popped?.Invoke(this, page);
                return Task.CompletedTask;
            }
        }
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }

        public IPopupAnimation Animation { get; set; }

        public event EventHandler BackgroundClicked;

        /// <summary>
        /// What the platform calls when the user taps outside the popup's content: raises
        /// BackgroundClicked, then closes the popup if CloseWhenBackgroundIsClicked and it is still open.
        /// </summary>
        public async Task SendBackgroundClick()
        {
            BackgroundClicked?.Invoke(this, EventArgs.Empty);
            if (CloseWhenBackgroundIsClicked && Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Contains(this))
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this);
            }
        }

        protected virtual void OnAppearingAnimationBegin()
        {
        }

        protected virtual void OnAppearingAnimationEnd()
        {
        }

        protected virtual void OnDisappearingAnimationBegin()
        {
        }

        protected virtual void OnDisappearingAnimationEnd()
        {
        }

        internal void SendAppearingAnimationBegin() => OnAppearingAnimationBegin();

        internal void SendAppearingAnimationEnd() => OnAppearingAnimationEnd();

        internal void SendDisappearingAnimationBegin() => OnDisappearingAnimationBegin();

        internal void SendDisappearingAnimationEnd() => OnDisappearingAnimationEnd();
    }
}

namespace Rg.Plugins.Popup.Animations
{
    public enum MoveAnimationOptions
    {
        Center,
        Left,
        Right,
        Top,
        Bottom
    }

    /// <summary>The timing of a popup's entry and exit; drawing it is the platform's part.</summary>
    public abstract class BaseAnimation : IPopupAnimation
    {
        public uint DurationIn { get; set; } = 200;

        public uint DurationOut { get; set; } = 200;

        public Easing EasingIn { get; set; } = Easing.Linear;

        public Easing EasingOut { get; set; } = Easing.Linear;

        public bool HasBackgroundAnimation { get; set; } = true;
    }

    public class FadeAnimation : BaseAnimation
    {
    }

    public class MoveAnimation : BaseAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }

        public MoveAnimationOptions PositionOut { get; set; }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    // The app imports this namespace; none of its extension methods is called.
    internal static class NamespaceMarker
    {
    }
}

namespace Rg.Plugins.Popup.Common
{
    // The app imports this namespace; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}
