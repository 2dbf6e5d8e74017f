namespace JalviVo.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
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
        /// <summary>
        /// Keeping the data is a restart of the app on the same device.
        /// </summary>
        public static void Start(ServerFixture server, bool keepData = false)
        {
            AndroidHost.Reset();
            Environment.SetEnvironmentVariable("JALVIVO_SERVER_URL", server.BaseUri.ToString());
            if (!keepData)
            {
                Environment.SetEnvironmentVariable("JALVIVO_DATA_DIR",
                    Path.Combine(Path.GetTempPath(), "jalvivo-tests", Guid.NewGuid().ToString("N")));
            }

            AndroidHost.LaunchMainLauncher(typeof(JalviVo.Droid.SplashActivity).Assembly);
        }

        /// <summary>
        /// Starts the app and logs in with a user name and password, as far as the home page.
        /// </summary>
        public static void LogIn(ServerFixture server, string userName = "demo", string password = "demo123")
        {
            Start(server);
            WaitForPage<JalviVo.Views.LoginByPhoneNumberPage>();
            Tap("LoginByUsernameAndPasswordCommand");
            WaitForPage<JalviVo.Views.LoginPage>();
            Type("UserName", userName);
            Type("Password", password);
            Tap("LoginCommand");
            WaitForPage<JalviVo.Views.HomePage>();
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

        /// <summary>
        /// The first view of type T that the user sees and that passes the check.
        /// </summary>
        public static T Find<T>(Func<T, bool> check = null) where T : Element
        {
            // The page on top first, then the pages it stands in (a drawer's menu, say).
            var found = FormsPlatform.VisiblePages.Reverse().SelectMany(page => page.Descendants()).OfType<T>()
                .FirstOrDefault(view => check == null || check(view));
            return found ?? throw new InvalidOperationException($"{CurrentPage.GetType().Name} shows no matching {typeof(T).Name}.");
        }

        /// <summary>
        /// Types into the entry whose text is bound to the given view-model property.
        /// </summary>
        public static void Type(string boundProperty, string text)
        {
            Find<InputView>(view => IsBoundTo(view, InputView.TextProperty, boundProperty)).Text = text;
        }

        /// <summary>
        /// Taps the toolbar item or button whose command is bound to the given view-model command.
        /// </summary>
        public static void Tap(string boundCommand)
        {
            var toolbarItem = FormsPlatform.VisiblePages.SelectMany(page => page.ToolbarItems)
                .FirstOrDefault(item => IsBoundTo(item, MenuItem.CommandProperty, boundCommand));
            if (toolbarItem != null)
            {
                ((IMenuItemController)toolbarItem).Activate();
                return;
            }

            Find<Button>(button => IsBoundTo(button, Button.CommandProperty, boundCommand)).SendClicked();
        }

        /// <summary>
        /// Opens the drawer menu's group whose title holds the given text, then taps its item with
        /// the given title (a group without items opens its page itself).
        /// </summary>
        public static void TapMenu(string group, string item = null)
        {
            var menu = Find<Syncfusion.ListView.XForms.SfListView>();
            var groupResult = menu.DataSource.Groups.First(g => ((string)g.Key).Contains(group));
            menu.RaiseItemTapped(groupResult);
            if (item != null)
            {
                menu.RaiseItemTapped(groupResult.Items.Cast<JalviVo.Models.MenuItem>().First(i => i.Title == item));
            }
        }

        /// <summary>
        /// Waits for a dialog that is open, and answers it with the given button.
        /// </summary>
        public static Dialog Answer(string button)
        {
            WaitUntil(() => Dialogs.Open.Count > 0, 20, "a dialog to open");
            var dialog = Dialogs.Open[Dialogs.Open.Count - 1];
            dialog.Tap(button);
            return dialog;
        }

        private static bool IsBoundTo(BindableObject view, BindableProperty property, string path)
        {
            // Xamarin.Forms keeps a property's binding in its internal context.
            var context = typeof(BindableObject).GetMethod("GetContext", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(view, new object[] { property });
            return (context?.GetType().GetField("Binding").GetValue(context) as Binding)?.Path == path;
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
