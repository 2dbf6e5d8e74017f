namespace JalviVo.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;
    using Android.App;
    using Xamarin.Forms;
    using Xamarin.Forms.Platform.Android;

    /// <summary>
    /// Starts the app the way the launcher does: a fresh device (data folder) pointed at the server
    /// replacement, then the activity marked MainLauncher.
    /// </summary>
    public static class Phone
    {
        public static void Start(ServerFixture server)
        {
            AndroidHost.Reset();
            Environment.SetEnvironmentVariable("JALVIVO_SERVER_URL", server.BaseUri.ToString());
            Environment.SetEnvironmentVariable("JALVIVO_DATA_DIR",
                Path.Combine(Path.GetTempPath(), "jalvivo-tests", Guid.NewGuid().ToString("N")));

            AndroidHost.LaunchMainLauncher(typeof(JalviVo.Droid.SplashActivity).Assembly);
        }

        public static Page CurrentPage => FormsPlatform.CurrentPage;

        /// <summary>
        /// Waits until the page the user sees is a T, and returns it.
        /// </summary>
        public static T WaitForPage<T>(int seconds = 20) where T : Page
        {
            WaitUntil(() => CurrentPage is T, seconds, $"the app to show {typeof(T).Name}; it shows {CurrentPage?.GetType().Name}");
            return (T)CurrentPage;
        }

        public static void WaitUntil(Func<bool> condition, int seconds, string what)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(seconds))
                {
                    throw new TimeoutException($"Waited {seconds}s for {what}.");
                }

                Thread.Sleep(20);
            }
        }
    }
}
