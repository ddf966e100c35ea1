/*
 * Shows a popup dialog whose title, icon and body view are set as bindable properties, and raises
 * OnClosing when the user dismisses it. ShowDialog pushes the page onto the popup stack without
 * awaiting it. PrepareLayout then places DialogContent into the layout and wires the close label.
 * It runs from ShowDialog when system animations are off, and otherwise from the
 * appearing-animation hook.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Common.Services;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.CustomControls.PromptDialog
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PromptDialogView : IPromptDialog
    {
        private TapGestureRecognizer _closeTapGestureRecognizer;
        private IPopupPlatform _popupPlatform;
        /// <summary>
        /// Resolved on first use and then cached, so the dependency lookup happens at most once per
        /// instance.
        /// </summary>
        private IPopupPlatform PopupPlatform => _popupPlatform ??= DependencyService.Get<IPopupPlatform>();

        public PromptDialogView()
        {
            InitializeComponent();
        }

        public event EventHandler OnClosing;

        public static readonly BindableProperty DialogContentProperty =
            BindableProperty.Create(nameof(DialogContent), typeof(View), typeof(PromptDialogView));

        public View DialogContent
        {
            get => (View)GetValue(DialogContentProperty);
            set => SetValue(DialogContentProperty, value);
        }

        public static readonly BindableProperty DialogTitleProperty =
            BindableProperty.Create(nameof(DialogTitle), typeof(string), typeof(PromptDialogView), string.Empty);

        public string DialogTitle
        {
            get => (string)GetValue(DialogTitleProperty);
            set => SetValue(DialogTitleProperty, value);
        }

        public static readonly BindableProperty DialogIconProperty =
            BindableProperty.Create(nameof(DialogIcon), typeof(string), typeof(PromptDialogView), string.Empty);

        public string DialogIcon
        {
            get => (string)GetValue(DialogIconProperty);
            set => SetValue(DialogIconProperty, value);
        }

        public BaseDialogViewModel BaseViewModel => BindingContext as BaseDialogViewModel;

        /// <summary>
        /// Hides the base property, so only assignments made through this type also pass the
        /// context to DialogContent. DialogContent must be set first, or the setter dereferences
        /// null.
        /// </summary>
        public new object BindingContext
        {
            get => base.BindingContext;
            set
            {
                base.BindingContext = value;
                DialogContent.BindingContext = value;
            }
        }

        public void ShowDialog()
        {
            // The push is not awaited, so the checks below run before the page has appeared.
            PopupNavigation.Instance.TryPushAsync(this).ConfigureAwait(false);

            if (!PopupPlatform.IsSystemAnimationEnabled)
            {
                PrepareLayout();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            OnClosing?.Invoke(this, EventArgs.Empty);
            // Returning false leaves the press unhandled, so the default back behaviour still runs
            // after OnClosing.
            return false;
        }

        protected override void OnAppearingAnimationBegin()
        {
            base.OnAppearingAnimationBegin();

            PrepareLayout();
        }

        private void PrepareLayout()
        {
            // PrepareLayout can run more than once per showing, and this guard keeps the close
            // label from getting a second tap handler.
            if (_closeTapGestureRecognizer == null)
            {
                _closeTapGestureRecognizer = new TapGestureRecognizer();
                _closeTapGestureRecognizer.Tapped += (s, e) =>
                {
                    // Pops the top popup and raises OnClosing only after the pop task finishes.
                    PopupNavigation.Instance.PopAsync().ContinueWith(arg =>
                    {
                        OnClosing?.Invoke(this, EventArgs.Empty);
                    });
                };
                CloseLabel.GestureRecognizers.Add(_closeTapGestureRecognizer);
            }

            DialogContentLayout.Content = DialogContent;
            // The body is swapped in after the page is built, so a layout pass is forced to size
            // it.
            DialogContentLayout.ForceLayout();
        }
    }
}
