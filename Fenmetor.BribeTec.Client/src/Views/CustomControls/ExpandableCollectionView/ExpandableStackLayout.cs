/*
 * A vertical stack that can collapse to zero height and expand back to the height from its first
 * measurement. OnMeasure records that height once and completes a task that Expand awaits for up
 * to three seconds; if no measurement arrives in time, Expand does nothing. Collapse and Expand
 * can animate opacity and height together, then set the final values directly.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Extensions;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls.ExpandableCollectionView
{
    public class ExpandableStackLayout : StackLayout
    {
        /// <summary>
        /// A single-use signal for the first measurement. Once it has completed or been cancelled,
        /// later waits return at once.
        /// </summary>
        private readonly TaskCompletionSource<bool> _onMeasureTcs;
        private readonly Task<bool> _onMeasure;

        public ExpandableStackLayout()
        {
            _onMeasureTcs = new TaskCompletionSource<bool>();
            _onMeasure = _onMeasureTcs.Task;
        }

        public double? OriginalHeight { get; private set; }

        public async Task Expand(bool animate)
        {
            await WaitOnMeasure(TimeSpan.FromSeconds(3)).ConfigureAwait(true);
            if (!OriginalHeight.HasValue)
            {
                return;
            }

            if (animate)
            {
                // WhenAny resumes when the first animation ends, and the assignments below then
                // fix the end state either way.
                await Task.WhenAny(
                    this.FadeTo(1, 300, Easing.CubicInOut),
                    this.AnimateHeight(OriginalHeight.Value, 300, Easing.CubicInOut))
                    .ConfigureAwait(true);
            }

            Opacity = 1;
            HeightRequest = OriginalHeight.Value;
        }

        public async Task Collapse(bool animate)
        {
            if (animate)
            {
                await Task.WhenAny(
                    this.FadeTo(0, 300, Easing.CubicInOut),
                    this.AnimateHeight(0, 300, Easing.CubicInOut))
                    .ConfigureAwait(true);
            }
   
            Opacity = 0;
            HeightRequest = 0;
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var sizeRequest = base.OnMeasure(widthConstraint, heightConstraint);

            // Only the first measurement is kept, so later layout changes do not update
            // OriginalHeight.
            if (OriginalHeight == null)
            {
                OriginalHeight = sizeRequest.Request.Height;
                _onMeasureTcs.TrySetResult(OriginalHeight != null);
            }

            return sizeRequest;
        }

        /// <summary>
        /// Starts hidden at zero height each time the parent changes.
        /// </summary>
        protected override async void OnParentSet()
        {
            // This should do nothing, but by default, we make sure this view is collapse until we get our real
            // measurement set.
            base.OnParentSet();
            await Collapse(false).ConfigureAwait(true);
        }
        
        private async Task WaitOnMeasure(TimeSpan timeSpan)
        {
            try
            {
                var cts = new CancellationTokenSource();
                // When the timeout fires, the signal is cancelled and the await below throws
                // TaskCanceledException. That exception is swallowed, so the caller sees
                // OriginalHeight still null.
                cts.Token.Register(() => _onMeasureTcs.TrySetCanceled());
                cts.CancelAfter(timeSpan);

                await _onMeasure.ConfigureAwait(true);
            }
            catch (TaskCanceledException)
            {
            }
        }
    }
}
