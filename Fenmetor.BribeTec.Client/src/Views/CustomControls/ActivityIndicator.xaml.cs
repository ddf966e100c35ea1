/*
 * A busy overlay shown as a popup. It has a clear background and stays open on background taps and
 * the back button. Its content starts hidden, then grows and fades in once the popup has appeared,
 * and shrinks and fades out as it leaves.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivityIndicator : PopupPage
    {
        public ActivityIndicator()
        {
            InitializeComponent();
            BackgroundColor = Color.Transparent;
            CloseWhenBackgroundIsClicked = false;
            // The content starts at zero scale and opacity, so the relative scale of 1 when
            // appearing brings it to full size.
            Content.Scale = 0;
            Content.Opacity = 0;
        }

        protected override async void OnAppearingAnimationEnd()
        {
            // WhenAny returns when the 250 ms scale ends; the 500 ms fade goes on running after
            // that.
            await Task.WhenAny(
                Content.RelScaleTo(1, 250, Easing.CubicInOut),
                Content.FadeTo(1, 500, Easing.SinInOut)
            );
        }

        protected override async void OnDisappearingAnimationBegin()
        {
            // This stops any appear animation still running, so it does not compete with the hide
            // animations.
            Content.CancelAnimations();
            await Task.WhenAny(
                Content.RelScaleTo(-1, 250, Easing.CubicInOut),
                Content.FadeTo(0, 250, Easing.SinInOut)
            );
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the popup stays open.
            return true;
        }
    }
}
