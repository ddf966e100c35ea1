/*
 * Installs a Xamarin.Forms platform so view models can run without a device. Init sets
 * Device.PlatformServices once per process under a lock. The platform runs main-thread work inline
 * and answers fixed values for sizes, colours, themes and hashes. It ignores timers and quitting,
 * and throws for tickers, streams, storage and opening URIs.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FenmetorBribeTec.Tests.Support
{
    /// <summary>
    /// Xamarin.Forms without a device: main-thread work runs at once, on the calling thread.
    /// Tests that use it share the static Device state, so they go in [Collection("Forms")].
    /// </summary>
    public sealed class FormsPlatform : IPlatformServices
    {
        private static readonly object Gate = new object();
        private static bool _set;

        public static void Init()
        {
            lock (Gate)
            {
                // Later Init calls from other tests keep the first instance instead of replacing
                // it.
                if (!_set)
                {
                    Device.PlatformServices = new FormsPlatform();
                    _set = true;
                }
            }
        }

        /// <summary>
        /// Together with the inline BeginInvokeOnMainThread, this makes main-thread callbacks
        /// finish before the call that queued them returns.
        /// </summary>
        public bool IsInvokeRequired => false;

        public string RuntimePlatform => "Test";

        public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;

        public void BeginInvokeOnMainThread(Action action) => action();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;

        /// <summary>
        /// Timers are never started, so their callbacks never run.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
        }

        public Ticker CreateTicker() => throw new NotSupportedException();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        /// <summary>
        /// Both hashes return the input unchanged.
        /// </summary>
        public string GetHash(string input) => input;

        public string GetMD5Hash(string input) => input;

        public Color GetNamedColor(string name) => Color.Default;

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void OpenUriAction(Uri uri) => throw new NotSupportedException();

        public void QuitApplication()
        {
        }
    }
}
