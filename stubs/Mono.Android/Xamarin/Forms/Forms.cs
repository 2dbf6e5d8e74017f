// Stands in for Xamarin.Forms.Platform.Android's Forms.Init and its platform services (main thread = caller, timers on System.Threading.Timer; an ended process's work no longer reaches the main thread).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        // How much faster than real time the device's timers run; a test may raise it so a
        // two-minute timer fires in a fraction of a second.
        public static double TimerSpeed { get; set; } = 1;

        // The device's timers that still run.
        public static int RunningTimers => Platform.Android.AndroidPlatformServices.RunningTimers;
        public static global::Android.Content.Context Context { get; private set; }

        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new Platform.Android.AndroidPlatformServices();
            Device.Info = new Platform.Android.AndroidDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, Platform.Android.SystemResourcesProvider>();
            if (!IsInitialized)
                Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    sealed class AndroidPlatformServices : IPlatformServices
    {
        static readonly System.Net.Http.HttpClient s_http = new System.Net.Http.HttpClient();

        /// <summary>
        /// Always false here, and BeginInvokeOnMainThread runs the action at once on the calling
        /// thread, where Android posts it to the UI looper.
        /// </summary>
        public bool IsInvokeRequired => false;
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action)
        {
            if (!global::Android.App.AndroidHost.InEndedProcess) action();
        }
        public Ticker CreateTicker() => new AndroidTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        /// <summary>
        /// Named colors always give Color.Default here, and opening a URI or quitting the
        /// application does nothing, where Android resolves the color, starts an activity for the
        /// URI and finishes the activity.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;
        public void OpenUriAction(Uri uri) { }
        public void QuitApplication() { }
        public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStorage(Path.Combine(global::Android.App.AndroidHost.DataDirectory, "isolated"));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
            NamedSize.Body => 16, NamedSize.Caption => 12, NamedSize.Header => 96, NamedSize.Title => 24, NamedSize.Subtitle => 16,
            _ => 14,
        };

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await s_http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync().ConfigureAwait(false) : null;
        }

        static readonly System.Collections.Generic.List<Timer> s_timers = new System.Collections.Generic.List<Timer>();

        internal static int RunningTimers { get { lock (s_timers) return s_timers.Count; } }

        // Calls the callback every interval on a timer thread until it returns false.
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            interval = TimeSpan.FromTicks((long)(interval.Ticks / Forms.TimerSpeed));
            Timer timer = null;
            timer = new Timer(_ =>
            {
                bool again;
                try { again = callback(); }
                catch (Exception e) { Console.WriteLine(e); again = false; }
                lock (s_timers)
                {
                    if (again && s_timers.Contains(timer)) timer.Change(interval, Timeout.InfiniteTimeSpan); else { timer.Dispose(); s_timers.Remove(timer); }
                }
            });
            lock (s_timers) s_timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        // The process ends: its timers stop.
        internal static void StopTimers()
        {
            lock (s_timers) { s_timers.ForEach(timer => timer.Dispose()); s_timers.Clear(); }
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Every native view gets a fixed size, capped at 100 by 40; Android measures the real
            // view.
            var width = double.IsPositiveInfinity(widthConstraint) ? 100 : Math.Min(widthConstraint, 100);
            var height = double.IsPositiveInfinity(heightConstraint) ? 40 : Math.Min(heightConstraint, 40);
            return new SizeRequest(new Size(width, height));
        }
    }

    // No frames are drawn here, so the device reports animations as off and Forms completes them at once.
    sealed class AndroidTicker : Ticker
    {
        Timer _timer;
        public override bool SystemEnabled => false;
        protected override void EnableTimer() => _timer = new Timer(_ => SendSignals(), null, 16, 16);
        protected override void DisableTimer() { _timer?.Dispose(); _timer = null; }
    }

    sealed class AndroidDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// A fixed 1080 by 1920 screen at a 2.625 scale, not read from the device's display
        /// metrics.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(411.43, 731.43);
        public override double ScalingFactor => 2.625;
    }

    sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// Always an empty dictionary here; Android fills it with the platform's text styles.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    sealed class IsolatedStorage : IIsolatedStorageFile
    {
        readonly string _root;
        public IsolatedStorage(string root) { _root = root; Directory.CreateDirectory(root); }

        string Full(string path) => Path.Combine(_root, path);
        public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(Full(path)); return Task.CompletedTask; }
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(File.Open(Full(path), mode, access));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(File.Open(Full(path), mode, access, share));
    }
}
