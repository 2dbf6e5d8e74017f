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
            // A new process starts with the app's in-memory settings empty.
            JalviVo.Helpers.Settings.CurrentDraftOrderId = null;
            JalviVo.Helpers.Settings.BasketCount = 0;
            PointAt(server.BaseUri);
            if (!keepData)
            {
                UseNewDataFolder();
            }

            AndroidHost.LaunchMainLauncher(typeof(JalviVo.Droid.SplashActivity).Assembly);
        }

        /// <summary>
        /// Points the app at the server with the given address.
        /// </summary>
        public static void PointAt(Uri server)
        {
            Environment.SetEnvironmentVariable("JALVIVO_SERVER_URL", server.ToString());
        }

        /// <summary>
        /// Points the app at a new, empty data folder: the data of a fresh device.
        /// </summary>
        public static void UseNewDataFolder()
        {
            Environment.SetEnvironmentVariable("JALVIVO_DATA_DIR",
                Path.Combine(Path.GetTempPath(), "jalvivo-tests", Guid.NewGuid().ToString("N")));
        }

        /// <summary>
        /// Starts the app and logs in with a user name and password, as far as the home page.
        /// </summary>
        public static void LogIn(ServerFixture server, string userName = "demo", string password = "demo123")
        {
            Start(server);
            OpenLoginPage();
            SubmitLogin(userName, password);
            WaitForPage<JalviVo.Views.HomePage>();
        }

        /// <summary>
        /// From the first page the app shows (login by phone number) to the login by user name and
        /// password.
        /// </summary>
        public static void OpenLoginPage()
        {
            WaitForPage<JalviVo.Views.LoginByPhoneNumberPage>();
            Tap("LoginByUsernameAndPasswordCommand");
            WaitForPage<JalviVo.Views.LoginPage>();
        }

        /// <summary>
        /// Fills in the login page with a user name and password and taps to log in.
        /// </summary>
        public static void SubmitLogin(string userName, string password)
        {
            Type("UserName", userName);
            Type("Password", password);
            Tap("LoginCommand");
        }

        public static Page CurrentPage => FormsPlatform.CurrentPage;

        /// <summary>
        /// Waits until the page the user sees is a T, and returns it.
        /// </summary>
        public static T WaitForPage<T>(int seconds = 20) where T : Page
        {
            // Shown, and the navigation that shows it has run its pages' OnNavigatedTo.
            WaitUntil(() => CurrentPage is T && !(Xamarin.Forms.Application.Current is Prism.PrismApplicationBase app && app.IsNavigating), seconds,
                $"the app to show {typeof(T).Name}; it shows {CurrentPage?.GetType().Name}");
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

            Tap(boundCommand, null);
        }

        /// <summary>
        /// Taps the button, or the view with a tap gesture, whose command is bound to the given
        /// view-model command (also through a list's BindingContext, as rows bind it) and, when a
        /// parameter is given, whose command parameter is that value: a tile, or a row's item.
        /// </summary>
        public static void Tap(string boundCommand, object parameter)
        {
            var view = Find<View>(v => TapTarget(v, boundCommand, parameter) != null);
            if (view is Button button)
            {
                button.SendClicked();
                return;
            }

            ((TapGestureRecognizer)TapTarget(view, boundCommand, parameter)).SendTapped(view);
        }

        /// <summary>
        /// Taps the view that shows the given text (a tile's caption, say): the nearest button or
        /// tap gesture on it or around it.
        /// </summary>
        public static void TapText(string text)
        {
            for (Element element = Find<View>(view => view.IsVisible && TextOf(view) == text); element != null; element = element.Parent)
            {
                if (element is Button button)
                {
                    button.SendClicked();
                    return;
                }

                var gesture = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (gesture != null)
                {
                    gesture.SendTapped((View)element);
                    return;
                }
            }

            throw new InvalidOperationException($"Nothing happens on a tap on \"{text}\".");
        }

        /// <summary>
        /// The text the user sees in the label or entry whose text is bound to the given
        /// view-model property.
        /// </summary>
        public static string Text(string boundProperty)
        {
            var view = Find<View>(v => (v is Label && IsBoundTo(v, Label.TextProperty, boundProperty)) || (v is InputView && IsBoundTo(v, InputView.TextProperty, boundProperty)));
            return TextOf(view);
        }

        /// <summary>
        /// The row of a list the user sees that shows the given item.
        /// </summary>
        public static View Row(object item)
        {
            return Find<Syncfusion.ListView.XForms.SfListView>(list => list.Children.Any(row => Equals(row.BindingContext, item)))
                .Children.First(row => Equals(row.BindingContext, item));
        }

        /// <summary>
        /// The texts of the labels in a view (a row, say), in order.
        /// </summary>
        public static string[] Texts(Element view)
        {
            return view.Descendants().OfType<Label>().Where(label => label.IsVisible).Select(TextOf).ToArray();
        }

        /// <summary>
        /// Sets the control whose value is bound to the given view-model property as the user
        /// would: a date picker's date, a time picker's time, a numeric box's number (of the type
        /// its parser gives).
        /// </summary>
        public static void Set(string boundProperty, object value)
        {
            var (view, property) = FindBound(boundProperty);
            if (view is Syncfusion.SfNumericTextBox.XForms.SfNumericTextBox box && value != null)
            {
                value = box.ParserMode == Syncfusion.SfNumericTextBox.XForms.Parsers.Decimal ? Convert.ToDecimal(value) : (object)Convert.ToDouble(value);
            }

            view.SetValue(property, value);
        }

        /// <summary>
        /// The value of the control whose value is bound to the given view-model property: what a
        /// picker, date or time picker or numeric box shows.
        /// </summary>
        public static object Value(string boundProperty)
        {
            var (view, property) = FindBound(boundProperty);
            return view.GetValue(property);
        }

        /// <summary>
        /// Picks the item shown with the given text in the picker or combo box whose selection is
        /// bound to the given view-model property.
        /// </summary>
        public static void Pick(string boundProperty, string shown)
        {
            var (view, _) = FindBound(boundProperty);
            if (view is Picker picker)
            {
                var path = (picker.ItemDisplayBinding as Binding)?.Path;
                picker.SelectedIndex = picker.ItemsSource.Cast<object>().ToList().FindIndex(item => Display(item, path) == shown);
                return;
            }

            // A combo box's drop-down shows each item through its item template, if it has one.
            var comboBox = (Syncfusion.XForms.ComboBox.SfComboBox)view;
            string Row(object item)
            {
                if (comboBox.ItemTemplate == null)
                {
                    return Display(item, comboBox.DisplayMemberPath);
                }

                var row = (View)comboBox.ItemTemplate.CreateContent();
                row.BindingContext = item;
                var shownText = string.Join(" ", Texts(row).Where(text => !string.IsNullOrEmpty(text)));
                return shownText.Length > 0 ? shownText : Display(item, comboBox.DisplayMemberPath);
            }

            comboBox.SelectedItem = comboBox.DataSource.Cast<object>().FirstOrDefault(item => Row(item) == shown)
                ?? throw new InvalidOperationException($"The drop-down shows no \"{shown}\"; it shows {string.Join(", ", comboBox.DataSource.Cast<object>().Select(item => $"\"{Row(item)}\""))}.");
        }

        private static object TapTarget(View view, string boundCommand, object parameter)
        {
            if (view is Button button)
            {
                return IsCommandBoundTo(button, Button.CommandProperty, boundCommand) && (parameter == null || Equals(button.CommandParameter, parameter)) ? button : null;
            }

            return view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault(gesture =>
                IsCommandBoundTo(gesture, TapGestureRecognizer.CommandProperty, boundCommand) && (parameter == null || Equals(gesture.CommandParameter, parameter)));
        }

        private static bool IsCommandBoundTo(BindableObject view, BindableProperty property, string command)
        {
            return IsBoundTo(view, property, command) || IsBoundTo(view, property, "BindingContext." + command);
        }

        private static (BindableObject View, BindableProperty Property) FindBound(string boundProperty)
        {
            BindableProperty Bound(View view) => view.GetType().GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
                .Where(field => field.FieldType == typeof(BindableProperty)).Select(field => (BindableProperty)field.GetValue(null))
                .FirstOrDefault(property => property != VisualElement.IsVisibleProperty && IsBoundTo(view, property, boundProperty));
            var found = Find<View>(view => Bound(view) != null);
            return (found, Bound(found));
        }

        private static string TextOf(View view)
        {
            return view switch
            {
                Label label => label.FormattedText?.ToString() ?? label.Text,
                Button button => button.Text,
                InputView input => input.Text,
                _ => null,
            };
        }

        private static string Display(object item, string path)
        {
            return string.IsNullOrEmpty(path) ? item?.ToString() : item?.GetType().GetProperty(path)?.GetValue(item)?.ToString();
        }

        /// <summary>
        /// Opens the drawer menu's group whose title holds the given text, then taps its item with
        /// the given title (a group without items opens its page itself).
        /// </summary>
        public static void TapMenu(string group, string item = null)
        {
            // The drawer's list, not a list of the page it stands beside.
            var menu = Find<Syncfusion.ListView.XForms.SfListView>(list => IsBoundTo(list, Syncfusion.ListView.XForms.SfListView.TapCommandProperty, "NavigateCommand"));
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
            return BoundPath(view, property) == path;
        }

        /// <summary>
        /// The path of the binding that sets the given property of the view (null if none does).
        /// </summary>
        internal static string BoundPath(BindableObject view, BindableProperty property)
        {
            // Xamarin.Forms keeps a property's binding in its internal context.
            var context = typeof(BindableObject).GetMethod("GetContext", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(view, new object[] { property });
            return (context?.GetType().GetField("Binding").GetValue(context) as Binding)?.Path;
        }

        /// <summary>
        /// Taps each caption of the menu page the user sees, checks the page it opens and goes back.
        /// </summary>
        public static void OpensEach((string Caption, Type Page)[] tiles)
        {
            var menu = CurrentPage;
            foreach (var (caption, page) in tiles)
            {
                TapText(caption);
                WaitUntil(() => CurrentPage.GetType() == page, 20, $"\"{caption}\" to open {page.Name}");
                AndroidHost.PressBack();
                WaitUntil(() => CurrentPage == menu, 20, $"back to {menu.GetType().Name}");
            }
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
