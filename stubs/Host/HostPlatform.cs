// Host stand-in (the missing phone head): the platform half of Xamarin.Forms. A main thread with
// a work queue that the host pumps (BeginInvokeOnMainThread, a SynchronizationContext, timers and
// the animation ticker all run there), the device's idiom, screen and system styles, and the
// platform part of the popup plug-in.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Fenmetor.BribeTec.Host
{
    /// <summary>
    /// The UI thread: runs posted work in order, due timers and, while animations run, ticker
    /// frames. Awaits on it resume on it (its SynchronizationContext posts to the queue).
    /// </summary>
    public sealed class MainThread : SynchronizationContext
    {
        private readonly BlockingCollection<(Action Action, bool IsAppWork)> _queue = new BlockingCollection<(Action, bool)>();
        private readonly List<(DateTime Due, TimeSpan Interval, Func<bool> Callback)> _timers = new List<(DateTime, TimeSpan, Func<bool>)>();
        private readonly Thread _thread;
        private volatile bool _stopped;
        private DateTime _lastWork = DateTime.UtcNow;
        private int _pendingAppWork;

        public MainThread(Action<Exception> onError)
        {
            OnError = onError;
            _thread = new Thread(Loop) { IsBackground = true, Name = "host main thread" };
            _thread.Start();
        }

        public Action<Exception> OnError { get; }

        public HostTicker Ticker { get; set; }

        public bool IsCurrent => Thread.CurrentThread == _thread;

        /// <summary>Time since the app last had work run here (a user acts on a settled screen).</summary>
        public TimeSpan IdleFor => _pendingAppWork > 0 ? TimeSpan.Zero : DateTime.UtcNow - _lastWork;

        public void Post(Action action) => Post(action, true);

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs the function on the main thread and waits for its result.</summary>
        public T Invoke<T>(Func<T> func)
        {
            if (IsCurrent)
            {
                return func();
            }

            // The host looking at the app is not the app's work: it leaves the idle time running.
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            if (!Post(() =>
            {
                try { done.SetResult(func()); }
                catch (Exception e) { done.SetException(e); }
            }, false))
            {
                throw new ObjectDisposedException(nameof(MainThread), "The host has stopped.");
            }

            return done.Task.GetAwaiter().GetResult();
        }

        public void Invoke(Action action) => Invoke(() => { action(); return true; });

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (_timers)
            {
                _timers.Add((DateTime.UtcNow + interval, interval, callback));
            }
        }

        /// <summary>Queues the work; false once the thread has stopped (work posted then is dropped).</summary>
        private bool Post(Action action, bool isAppWork)
        {
            Interlocked.Add(ref _pendingAppWork, isAppWork ? 1 : 0);
            try
            {
                if (!_stopped && _queue.TryAdd((action, isAppWork)))
                {
                    return true;
                }
            }
            catch (InvalidOperationException)
            {
                // Stopped meanwhile.
            }

            Interlocked.Add(ref _pendingAppWork, isAppWork ? -1 : 0);
            return false;
        }

        public void Stop()
        {
            _stopped = true;
            _queue.CompleteAdding();
        }

        private void Loop()
        {
            SetSynchronizationContext(this);
            while (!_stopped)
            {
                if (_queue.TryTake(out var work, 10))
                {
                    Run(work.Action);
                    if (work.IsAppWork)
                    {
                        _lastWork = DateTime.UtcNow;
                        Interlocked.Decrement(ref _pendingAppWork);
                    }
                }

                List<(DateTime Due, TimeSpan Interval, Func<bool> Callback)> due;
                lock (_timers)
                {
                    due = _timers.Where(t => t.Due <= DateTime.UtcNow).ToList();
                    _timers.RemoveAll(t => due.Contains(t));
                }

                foreach (var timer in due)
                {
                    // A callback that answers true runs again after its interval.
                    Run(() =>
                    {
                        if (timer.Callback())
                        {
                            StartTimer(timer.Interval, timer.Callback);
                        }
                    });
                }

                Ticker?.Frame();
            }
        }

        private void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                OnError(e);
            }
        }
    }

    /// <summary>The animation clock: while Forms has animations running, a frame every 16 ms.</summary>
    public sealed class HostTicker : Ticker
    {
        private bool _enabled;
        private DateTime _next;

        internal void Frame()
        {
            if (_enabled && DateTime.UtcNow >= _next)
            {
                _next = DateTime.UtcNow.AddMilliseconds(16);
                SendSignals(-1);
            }
        }

        protected override void EnableTimer() => _enabled = true;

        protected override void DisableTimer() => _enabled = false;
    }

    /// <summary>Xamarin.Forms' platform services, as an Android head provides them.</summary>
    public sealed class HostPlatformServices : IPlatformServices
    {
        private readonly MainThread _mainThread;
        private readonly Action _quit;
        private readonly Action<string> _open;

        public HostPlatformServices(MainThread mainThread, Action quit, Action<string> open)
        {
            _mainThread = mainThread;
            _quit = quit;
            _open = open;
        }

        public bool IsInvokeRequired => !_mainThread.IsCurrent;

        /// <summary>
        /// Android: the platform the app's settings, the version check and the sign-in path
        /// (no iOS cookie clearing, no UWP version trimming) were written for.
        /// </summary>
        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => _mainThread.Post(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback) => _mainThread.StartTimer(interval, callback);

        public Ticker CreateTicker() => _mainThread.Ticker = new HostTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: case NamedSize.Caption: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 20;
                case NamedSize.Subtitle: return 18;
                case NamedSize.Title: return 22;
                case NamedSize.Header: return 24;
                default: return 14;
            }
        }

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }
        }

        public string GetHash(string input) => GetMD5Hash(input);

        public void QuitApplication() => _quit();

        public Color GetNamedColor(string name) => Color.Default;

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void OpenUriAction(Uri uri) => _open(uri.ToString());
    }

    /// <summary>A 10-inch tablet held in landscape.</summary>
    public sealed class HostDeviceInfo : DeviceInfo
    {
        public HostDeviceInfo()
        {
            CurrentOrientation = DeviceOrientation.Landscape;
        }

        public override Size PixelScreenSize => new Size(1920, 1200);

        public override Size ScaledScreenSize => new Size(1280, 800);

        public override double ScalingFactor => 1.5;
    }

    /// <summary>The system's named text styles (Device.Styles).</summary>
    public sealed class HostSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            foreach (var (key, size) in new[]
            {
                (Device.Styles.TitleStyleKey, 22d), (Device.Styles.SubtitleStyleKey, 18d), (Device.Styles.BodyStyleKey, 14d),
                (Device.Styles.CaptionStyleKey, 12d), (Device.Styles.ListItemTextStyleKey, 16d), (Device.Styles.ListItemDetailTextStyleKey, 14d),
            })
            {
                var style = new Style(typeof(Label));
                style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = size });
                resources[key] = style;
            }

            return resources;
        }
    }

    /// <summary>The popup plug-in's platform half: popups appear without system animations.</summary>
    public sealed class HostPopupPlatform : IPopupPlatform
    {
        public bool IsSystemAnimationEnabled => false;
    }
}
