// Stands in for the Xamarin.Forms Android platform (Forms.Init and the renderers of the Android head):
// the phone's main thread, Device.PlatformServices and Device.Info, the system resources, alerts
// answered on the console, and the page lifecycle that the renderers drive.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneStandIns
{
    /// <summary>The phone's main thread: runs posted work in order. Each started app gets its own
    /// context on that one thread, which counts that app's async void methods in progress.</summary>
    public sealed class UiThread : SynchronizationContext
    {
        static readonly BlockingCollection<(UiThread, SendOrPostCallback, object)> queue = new BlockingCollection<(UiThread, SendOrPostCallback, object)>();
        static readonly Thread thread = new Thread(Loop) { IsBackground = true, Name = "main" };
        static int pending;
        int operations;
        public static Action Idle;

        static UiThread() => thread.Start();

        public Thread Thread => thread;
        public bool IsIdle => Volatile.Read(ref pending) == 0;
        public int Operations => Volatile.Read(ref operations);
        public override void Post(SendOrPostCallback d, object state) { Interlocked.Increment(ref pending); queue.Add((this, d, state)); }
        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));
        public override void OperationStarted() => Interlocked.Increment(ref operations);
        public override void OperationCompleted() => Interlocked.Decrement(ref operations);
        public override SynchronizationContext CreateCopy() => this;

        public void Invoke(Action action)
        {
            if (Thread.CurrentThread == thread) { action(); return; }
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(_ => { try { action(); done.SetResult(true); } catch (Exception e) { done.SetException(e); } }, null);
            done.Task.GetAwaiter().GetResult();
        }

        public T Invoke<T>(Func<T> f) { T r = default; Invoke(() => { r = f(); }); return r; }

        static void Loop()
        {
            foreach (var (context, d, state) in queue.GetConsumingEnumerable())
            {
                SetSynchronizationContext(context);
                Run(() => d(state));
                if (Volatile.Read(ref pending) == 1) Run(Idle);
                Interlocked.Decrement(ref pending);
            }
        }

        static void Run(Action a)
        {
            try { a?.Invoke(); }
            catch (Exception e) { FormsPlatform.Out.WriteLine("[Error] " + e.GetBaseException().Message); }
        }
    }

    /// <summary>Starts Forms as the Android head would, and plays the renderer's part in the page lifecycle.</summary>
    public static class FormsPlatform
    {
        public static UiThread Ui { get; private set; } = new UiThread();
        public static TextWriter Out = Console.Out;
        static readonly List<string> alerts = new List<string>();
        static readonly object subscriber = new object();
        static List<Page> shown = new List<Page>();
        static Application shownApp;

        public static IReadOnlyList<string> Alerts { get { lock (alerts) return alerts.ToList(); } }

        /// <summary>May be called again: a new context on the main thread, no alerts yet.</summary>
        public static void Init()
        {
            Ui = new UiThread();
            Device.PlatformServices = new PlatformServices();
            Device.Info = new PhoneInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
            lock (alerts) alerts.Clear();
            UiThread.Idle = ShowPages;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, a) =>
            {
                lock (alerts) alerts.Add(a.Title + ": " + a.Message);
                Out.WriteLine($"[Alerta] {a.Title}: {a.Message} [{a.Cancel ?? a.Accept}]");
                // Answered at once with no user: true when there is no cancel button, else false
                // (cancel). On a phone, Xamarin.Forms waits for the user's tap.
                a.SetResult(a.Cancel == null);
            });
        }

        public static Page ModalTop => Application.Current?.MainPage?.Navigation.ModalStack.LastOrDefault();

        /// <summary>The page on top and the pages it shows: a modal page, else MainPage and its detail or current pages.</summary>
        public static List<Page> ShownPages()
        {
            var pages = new List<Page>();
            void Add(Page p)
            {
                if (p == null) return;
                pages.Add(p);
                if (p is FlyoutPage f) { Add(f.Flyout); Add(f.Detail); }
                else if (p is IPageContainer<Page> c) Add(c.CurrentPage);
            }
            Add(ModalTop ?? Application.Current?.MainPage);
            return pages;
        }

        /// <summary>Runs when the main thread is idle, as a renderer would after a change of pages.
        /// The pages of an app that is no longer Application.Current are just forgotten.</summary>
        static void ShowPages()
        {
            var now = ShownPages();
            var old = shownApp == Application.Current ? shown : new List<Page>();
            shownApp = Application.Current;
            shown = now;
            foreach (var p in old.Where(p => !now.Contains(p))) p.SendDisappearing();
            foreach (var p in now)
            {
                p.IsPlatformEnabled = true;
                if (!old.Contains(p)) p.SendAppearing();
            }
        }

        class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => Thread.CurrentThread != Ui.Thread;
            public string RuntimePlatform => Device.Android;
            /// <summary>
            /// Always Light here; Android reports the system's theme.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public void BeginInvokeOnMainThread(Action action) => Ui.Post(_ => action(), null);
            public Ticker CreateTicker() => new TimerTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => GetMD5Hash(input);
            public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
            /// <summary>
            /// Every named size is 14 here, while Android gives different sizes for Micro, Small,
            /// Medium and Large.
            /// </summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
            public Color GetNamedColor(string name) => Color.Default;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);
            /// <summary>
            /// Throws here, while the Android platform supplies an isolated store.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            public void OpenUriAction(Uri uri) => Out.WriteLine("[Abrir] " + uri);
            public void QuitApplication() { }
            /// <summary>
            /// Every view measures 100 by 20 here, whatever its content and constraints; Android
            /// measures the native view.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => Ui.Post(__ => { if (!callback()) timer.Dispose(); }, null), null, interval, interval);
            }
        }

        class TimerTicker : Ticker
        {
            Timer timer;
            protected override void EnableTimer() => timer = new Timer(_ => Ui.Post(__ => SendSignals(), null), null, 16, 16);
            protected override void DisableTimer() => timer?.Dispose();
        }

        class PhoneInfo : DeviceInfo
        {
            /// <summary>
            /// Fixed 1080 by 1920 at factor 3 here; Android reports the real screen.
            /// </summary>
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }
    }
}
