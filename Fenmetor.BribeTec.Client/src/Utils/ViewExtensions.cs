using System.Threading.Tasks;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Extensions
{
    public static class ViewExtensions
    {
        /// <summary>
        /// Animates HeightRequest from the current height to the given one, like FadeTo does for
        /// the opacity. Completes with true when the animation was cancelled.
        /// </summary>
        public static Task<bool> AnimateHeight(this VisualElement view, double height, uint length = 250, Easing easing = null)
        {
            var completion = new TaskCompletionSource<bool>();
            if (view == null)
            {
                completion.SetResult(true);
                return completion.Task;
            }

            // An unset HeightRequest (-1) starts from the height the view has now.
            var start = view.HeightRequest >= 0 ? view.HeightRequest : view.Height;
            if (start < 0)
            {
                start = 0;
            }

            var animation = new Animation(value => view.HeightRequest = value, start, height, easing ?? Easing.Linear);
            animation.Commit(view, nameof(AnimateHeight), 16, length,
                finished: (value, cancelled) =>
                {
                    if (!cancelled)
                    {
                        view.HeightRequest = height;
                    }

                    completion.TrySetResult(cancelled);
                });

            return completion.Task;
        }
    }
}
