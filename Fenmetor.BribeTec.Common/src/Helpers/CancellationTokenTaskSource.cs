/*
 * Wraps a CancellationToken in a Task<T> that ends in the Canceled state when the token is
 * cancelled. Nothing here sets a result, so otherwise the task stays incomplete. Dispose removes
 * the token registration.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Common.Helpers
{
    public sealed class CancellationTokenTaskSource<T> : System.IDisposable
    {
        private readonly System.IDisposable _registration;

        public CancellationTokenTaskSource(CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                // An already-cancelled token gets a finished cancelled task and no registration,
                // which is why _registration may be null.
                Task = System.Threading.Tasks.Task.FromCanceled<T>(cancellationToken);
            }
            else
            {
                var tcs = new TaskCompletionSource<T>();
                // Passing false keeps the callback from going through the captured synchronization
                // context.
                _registration = cancellationToken.Register(() => tcs.TrySetCanceled(cancellationToken), false);
                Task = tcs.Task;
            }
        }

        public Task<T> Task { get; private set; }

        public void Dispose()
        {
            _registration?.Dispose();            
        }
    }
}
