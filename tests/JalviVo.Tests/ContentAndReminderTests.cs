/*
 * Drives the app through its screens on a simulated Android host against the shared test server,
 * covering health articles, contact and tickets, the static pages, reminders with their alarms and
 * notifications, and the toolbar's basket badge. Each test logs in (or only starts the app)
 * through Phone, taps bound commands, menu entries and texts, waits for the expected page, and
 * then checks what is visible. It also reads state outside the UI: the Realm database, the
 * server's store, and the host's dialer, mail, alarm and notification stubs. Reminder tests read
 * the alarm list directly, fire alarms by moving the host clock, and follow each alarm by its
 * pending intent's request code. A static host switch that one test changes,
 * Email.IsComposeSupported, is put back in a finally block so the other tests in the collection
 * see its default.
 */
namespace JalviVo.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Android.App;
    using Android.OS;
    using JalviVo.Droid.BroadcastReceivers;
    using JalviVo.Droid.Services;
    using JalviVo.Models;
    using JalviVo.Services.Interfaces;
    using JalviVo.Strings;
    using JalviVo.Views;
    using Prism.Ioc;
    using Realms;
    using Xamarin.Essentials;
    using Xunit;

    /// <summary>
    /// Health articles, contact and tickets, the static pages, reminders with their alarms and
    /// notifications, and the toolbar's basket badge.
    /// </summary>
    [Collection("server")]
    public class ContentAndReminderTests
    {
        /// <summary>
        /// One fixture instance serves every test in the "server" collection. Logins, seeding and
        /// the server-side store all go through it.
        /// </summary>
        private readonly ServerFixture server;

        public ContentAndReminderTests(ServerFixture server) => this.server = server;

        /// <summary>
        /// Reads the host alarm manager's live list on each access, so an assertion made after a
        /// call sees the alarms as they stand then. An alarm set again under the same request code
        /// replaces its entry rather than adding one.
        /// </summary>
        private static IReadOnlyList<AlarmManager.Alarm> Alarms => AndroidHost.AlarmManager.Alarms;

        /// <summary>
        /// The texts the user sees on the page on top.
        /// </summary>
        private static List<string> Shown() =>
            Phone.CurrentPage.Descendants().OfType<Xamarin.Forms.Label>().Where(IsVisible).Select(label => label.Text).ToList();

        /// <summary>
        /// Walks up the parent chain, so an element counts as visible only if it and every
        /// VisualElement ancestor are visible. The walk ends with true at the first ancestor that
        /// isn't a VisualElement, which includes a null parent at the top of the tree.
        /// </summary>
        private static bool IsVisible(Xamarin.Forms.Element element) =>
            !(element is Xamarin.Forms.VisualElement view) || (view.IsVisible && IsVisible(view.Parent));

        /// <summary>
        /// Polls Shown for up to 10 seconds until the text's presence equals shown. With shown
        /// false it waits for the text to disappear, as after a delete.
        /// </summary>
        private static void WaitToShow(string text, bool shown = true) =>
            Phone.WaitUntil(() => Shown().Contains(text) == shown, 10, $"the page {(shown ? "to show" : "to stop showing")} \"{text}\"");

        /// <summary>
        /// Turns a local wall-clock time into Unix milliseconds using the machine's offset. This is
        /// the unit of TriggerAtMillis, so the two can be subtracted within a tolerance.
        /// </summary>
        private static long Millis(DateTime localTime) => new DateTimeOffset(localTime).ToUnixTimeMilliseconds();

        /// <summary>
        /// The time of day the given minutes from now, to the minute, as a time picker gives it.
        /// </summary>
        private static DateTime InMinutes(int minutes) => DateTime.Today.AddMinutes((int)DateTime.Now.TimeOfDay.TotalMinutes + minutes);

        /// <summary>
        /// Goes from the reminders list to the edit page, fills it, saves, and returns only once
        /// the list shows the comments. Callers can therefore read the alarm list straight after
        /// this call; time is a time of day, as the picker takes it.
        /// </summary>
        private static void AddReminder(string comments, string type, TimeSpan time)
        {
            Phone.Tap("AddReminderCommand");
            Phone.WaitForPage<EditReminderPage>();
            Phone.Type("Comments", comments);
            Phone.Pick("SelectedReminderType", type);
            Phone.Set("SelectedTime", time);
            Phone.Tap("SaveReminderCommand");
            Phone.WaitForPage<RemindersPage>();
            WaitToShow(comments);
        }

        [Fact]
        public void ArticlesAreListedFilteredByTitleAndTypeAndRead()
        {
            Phone.LogIn(server);
            // Articles come in the sync's second phase, after the home page opens.
            Phone.WaitUntil(() => Realm.GetInstance(App.RealmConfiguration).All<Knowledge>().Count() == 4, 20, "the articles to sync");
            // The synced titles are read from Realm so that visible labels can be told apart from
            // other page text.
            var titles = Realm.GetInstance(App.RealmConfiguration).All<Knowledge>().ToList().Select(k => k.Title).ToList();
            // Keeps only the visible labels that are article titles, so headings and filter
            // captions on the page are not counted.
            string[] Articles() => Shown().Intersect(titles).ToArray();
            Phone.TapMenu("دانستنیهای سلامت");
            Phone.WaitForPage<ArticlesPage>();
            Phone.WaitUntil(() => Articles().Length == 4, 10, "the four articles");

            Phone.Tap("ShowSearchPopupCommand");
            Phone.WaitForPage<ArticleSearchPage>();
            // The title term and the type together narrow the four articles down to one.
            Phone.Type("ArticleTitleSearchTerm", "خون");
            Phone.Pick("SearchArticleType", "دیابت");
            Phone.Tap("ApplySearchFiltersCommand");

            Phone.WaitForPage<ArticlesPage>();
            WaitToShow("خون");
            Assert.Equal(new[] { "چگونه قند خون را درست اندازه بگیریم" }, Articles());
            // Clearing only the type filter keeps the title term, so the two articles whose titles
            // contain it remain.
            Phone.Tap("ClearAppliedSearchArticleTypeCommand");
            Assert.Equal(2, Articles().Length);

            // The list's items are the Knowledge objects themselves, so a row is found by its
            // bound item and tapped through RaiseItemTapped, as a user tap would be.
            var list = Phone.Find<Syncfusion.ListView.XForms.SfListView>();
            var article = list.ItemsSource.Cast<Knowledge>().Single(k => k.Title == "فشار خون طبیعی چقدر است؟");
            // A row shows the article's title followed by the name of its type.
            Assert.Equal(new[] { article.Title, "فشار خون" }, Phone.Texts(Phone.Row(article)));
            list.RaiseItemTapped(article);
            var page = Phone.WaitForPage<ShowArticlePage>();
            // The page's Title is set after the page appears, hence the wait before reading it.
            Phone.WaitUntil(() => page.Title == article.Title, 10, "the article's title");
            // The article body reaches the WebView as an HtmlWebViewSource, so its raw HTML can be
            // searched for a heading.
            Assert.Contains("<h2>فشار خون طبیعی</h2>", ((Xamarin.Forms.HtmlWebViewSource)Phone.Find<Xamarin.Forms.WebView>().Source).Html);

            // Back from the article, the list keeps its filter.
            AndroidHost.PressBack();
            Phone.WaitForPage<ArticlesPage>();
            Assert.Equal(2, Articles().Length);
        }

        [Fact]
        public void ContactUsCallsAndEmailsSupportAndOpensATicket()
        {
            Phone.LogIn(server);
            Phone.TapMenu("تماس با ما");
            Phone.WaitForPage<ContactusPage>();

            Phone.Tap("CallCommand");
            // The dialer stub records every number it is given; Last is the one this tap dialed.
            Assert.Equal("02100000001", PhoneDialer.Dialed.Last());

            // Tapping the address label opens a compose. The recipient checked is the one the
            // compose call received, which is compared on its own and not with the label's text.
            Phone.TapText("support@mail.example");
            Assert.Equal(new[] { "support@helpdesk.example" }, Email.Composed.Last().To);
            // A phone without a mail app says so.
            Email.IsComposeSupported = false;
            // The switch is static, so it is restored in finally; otherwise later tests in the
            // collection would run as if the phone had no mail app.
            try
            {
                Phone.TapText("support@mail.example");
                // Answer presses the named button on the open alert and gives back the alert, so
                // its message can be checked.
                Assert.Equal("برنامه ای برای ارسال ایمیل روی دستگاه شما نصب نیست", Phone.Answer("تایید").Message);
            }
            finally
            {
                Email.IsComposeSupported = true;
            }

            Phone.Tap("NavigateToTicketPageCommand");
            Phone.WaitForPage<TicketPage>();
        }

        [Fact]
        public void TicketIsCheckedThenKeptByTheServer()
        {
            Phone.LogIn(server);
            Phone.TapMenu("ثبت شکایت");
            Phone.WaitForPage<TicketPage>();

            // With both fields empty, the title is checked first.
            Phone.Tap("SubmitTicketCommand");
            Assert.Contains(Resources.TitleCannotBeEmpty, Phone.Answer(Resources.Ok).Message);
            Phone.Type("Title", "کندی نمودار");
            // A three-character comment passes the title check but fails the length check.
            Phone.Type("Comments", "کند");
            Phone.Tap("SubmitTicketCommand");
            Assert.Equal(Resources.CommentsMustBeMoreThan4Chars, Phone.Answer(Resources.Ok).Message.Trim());

            Phone.Type("Comments", "نمودار قند خون دیر باز می شود");
            Phone.Tap("SubmitTicketCommand");
            // A valid ticket closes the page and lands on home.
            Phone.WaitForPage<HomePage>();
            // The server keeps the ticket with the description and the id of the logged-in user.
            var ticket = server.Store.Tickets.Single(t => t.Title == "کندی نمودار");
            Assert.Equal("نمودار قند خون دیر باز می شود", ticket.Description);
            Assert.Equal(Helpers.Settings.CurrentUserId, ticket.UserId);
        }

        [Fact]
        public void AboutAndRulesOpenFromTheMenuAndTheDashboard()
        {
            Phone.LogIn(server);
            Phone.TapMenu("درباره ما");
            Phone.WaitForPage<AboutRalronexPage>();
            // The page renders its text as visible labels, and one of them is the app's name.
            Assert.Contains("جالویو", Shown());
            Phone.TapMenu("قوانین");
            Assert.Equal(Resources.Rules, Phone.WaitForPage<RulesPage>().Title);

            // The same pages are also reachable from the home dashboard through an overview page.
            // Back from the rules page returns to that overview and not to home.
            Phone.TapMenu("صفحه اصلی");
            Phone.WaitForPage<HomePage>();
            Phone.TapText("درباره ما");
            Phone.WaitForPage<AboutRalronexOverviewPage>();
            Phone.TapText("قوانین و نحوه فروش و ارسال کالا");
            Phone.WaitForPage<RulesPage>();
            AndroidHost.PressBack();
            Phone.WaitForPage<AboutRalronexOverviewPage>();
            Phone.TapText("درباره ما");
            Phone.WaitForPage<AboutRalronexPage>();
        }

        [Fact]
        public void ReminderAlarmNotifiesRepeatsDailyAndIsCancelledWithTheReminder()
        {
            Phone.LogIn(server);
            Phone.TapText("یادآوری ها");
            Phone.WaitForPage<RemindersPage>();
            // The time is whole minutes and two hours ahead, so the picker can hold it exactly and
            // the alarm lies in the future.
            var at = InMinutes(120);

            AddReminder("قبل از صبحانه", "تست قند خون", at.TimeOfDay);

            Assert.Contains("تست قند خون", Shown());
            // The list shows the reminder's time formatted as HH:mm.
            Assert.Contains(at.ToString("HH:mm"), Shown());
            // The test user's single reminder supplies the RequestId that its alarm must carry.
            var reminder = Realm.GetInstance(App.RealmConfiguration).All<Reminder>().Single(r => r.UserId == Helpers.Settings.CurrentUserId);
            var alarm = Assert.Single(Alarms);
            // On the host's default SDK level, the alarm is set with SetExactAndAllowWhileIdle.
            Assert.Equal(nameof(AlarmManager.SetExactAndAllowWhileIdle), alarm.Method);
            // A tolerance of ±2000 ms absorbs the gap between the picker time and the scheduled
            // moment.
            Assert.InRange(alarm.TriggerAtMillis - Millis(at), -2000, 2000);
            // The pending intent targets AlarmBroadcastReceiver, and its request code is the
            // reminder's RequestId, which later lets the same reminder replace or cancel it.
            Assert.Equal(typeof(AlarmBroadcastReceiver).FullName, alarm.Operation.Intent.Component.ClassName);
            Assert.Equal(reminder.RequestId, alarm.Operation.RequestCode);

            // The device's clock reaches the alarm.
            AndroidHost.Clock = () => alarm.TriggerAtMillis;
            // FireDue returns how many due alarms it delivered, and here it must be exactly this
            // one.
            Assert.Equal(1, AndroidHost.AlarmManager.FireDue());
            var notification = AndroidHost.NotificationManager.Posted.Last().Notification;
            // The title combines the reminder type's name after a fixed prefix, and the text is
            // the reminder's comments.
            Assert.Equal("یادآوری تست قند خون", notification.ContentTitle);
            Assert.Equal("قبل از صبحانه", notification.ContentText);
            var next = Assert.Single(Alarms);
            // 86,400,000 ms is 24 hours. The receiver sets the next day's alarm, and the fired one
            // is gone, so a single alarm remains.
            Assert.Equal(alarm.TriggerAtMillis + 86_400_000, next.TriggerAtMillis);
            Assert.Equal(reminder.RequestId, next.Operation.RequestCode);
            // The repeat fires in turn and sets the day after under the same request id.
            AndroidHost.Clock = () => next.TriggerAtMillis;
            Assert.Equal(1, AndroidHost.AlarmManager.FireDue());
            Assert.Equal(reminder.RequestId, Assert.Single(Alarms).Operation.RequestCode);

            // The delete command is bound through the row's BindingContext, hence the path.
            Phone.Tap("BindingContext.DeleteCommand");
            Phone.Answer(Resources.Yes);
            WaitToShow("قبل از صبحانه", false);
            // Deleting the reminder also cancels its alarm, so none is left.
            Assert.Empty(Alarms);
        }

        [Fact]
        public void BasketCountShowsAsABadgeOnTheToolbarsBasketItem()
        {
            // The new user's basket is seeded with one product at quantity 2 before the login.
            server.LogInAsNewUser(user => server.Basket(user, (ServerFixture.AccuChek, 2)));

            var mainPage = (MainPage)Xamarin.Forms.Application.Current.MainPage;
            // The basket item is found by its bound command, since its text cannot identify it.
            var basket = mainPage.ToolbarItems.Single(item => item.Command == ((ViewModels.MainPageViewModel)mainPage.BindingContext).ShowBasketCommand);
            var menu = AndroidHost.CurrentActivity.FindViewById<Android.Support.V7.Widget.Toolbar>(Droid.Resource.Id.Toolbar).Menu;
            // Forms toolbar items map in order onto the native toolbar's menu items, so the index
            // picks the native item. The as cast gives null until the icon is a BadgeDrawable,
            // hence the wait.
            BadgeDrawable Badge() => menu.GetItem(mainPage.ToolbarItems.IndexOf(basket)).Icon as BadgeDrawable;
            Phone.WaitUntil(() => Badge() != null, 10, "the basket badge");
            // The badge shows the quantity, 2, even though the basket has a single line.
            Assert.Equal("2", Badge().Text);
        }

        // The rules under the reminder job: when the first alarm goes off, one alarm per request id
        // (found again without the extras), and the alarm call each Android version gets.
        [Fact]
        public void AlarmTimeRequestIdsAndAndroidVersions()
        {
            // The app is only started, not logged in, since the alarm service is called directly.
            Phone.Start(server);
            Phone.WaitForPage<LoginByPhoneNumberPage>();
            // The service is resolved from the app's Prism container, so it is the same instance
            // the pages use.
            var alarms = ((App)Xamarin.Forms.Application.Current).Container.Resolve<INotificationAlarmService>();
            // Of fails unless exactly one alarm carries the request code, which also proves there
            // are no duplicates.
            AlarmManager.Alarm Of(int id) => Alarms.Single(a => a.Operation.RequestCode == id);

            // Midnight has always passed by the time the test runs, so the alarm goes to
            // tomorrow's midnight. 23:59:59 is normally still ahead, so its alarm stays today.
            alarms.SetAlarmAsync(1, TimeSpan.Zero, "a", "b").Wait();
            alarms.SetAlarmAsync(2, new TimeSpan(23, 59, 59), "a", "b").Wait();
            Assert.InRange(Of(1).TriggerAtMillis - Millis(DateTime.Today.AddDays(1)), -2000, 2000);
            Assert.InRange(Of(2).TriggerAtMillis - Millis(DateTime.Today.Add(new TimeSpan(23, 59, 59))), -2000, 2000);

            // Setting id 1 again replaces its alarm: the count stays at 2 and the title extra is
            // the new one. This shows the alarm is matched by request code regardless of its
            // extras.
            alarms.SetAlarmAsync(1, new TimeSpan(8, 0, 0), "c", "d").Wait();
            Assert.Equal(2, Alarms.Count);
            Assert.Equal("c", Of(1).Operation.Intent.GetStringExtra("title"));
            // CancelAlarm reports true and removes only id 1's alarm.
            Assert.True(alarms.CancelAlarm(1));
            Assert.Equal(2, Assert.Single(Alarms).Operation.RequestCode);

            // SdkInt is set by the test. KitKat gets SetExact and Jelly Bean gets the plain Set.
            Build.VERSION.SdkInt = BuildVersionCodes.Kitkat;
            alarms.SetAlarmAsync(3, TimeSpan.Zero, "a", "b").Wait();
            Build.VERSION.SdkInt = BuildVersionCodes.JellyBean;
            alarms.SetAlarmAsync(4, TimeSpan.Zero, "a", "b").Wait();
            Assert.Equal(nameof(AlarmManager.SetExact), Of(3).Method);
            Assert.Equal(nameof(AlarmManager.Set), Of(4).Method);
        }

        [Fact]
        public void EditingAReminderMovesItsOwnAlarmAndEachReminderHasOne()
        {
            Phone.LogIn(server);
            Phone.TapMenu("یادآوری ها");
            Phone.WaitForPage<RemindersPage>();
            // The two reminders are 120 and 600 minutes ahead, so their alarms never coincide.
            AddReminder("انسولین شب", "تزریق انسولین", InMinutes(120).TimeOfDay);
            AddReminder("فشار صبح", "اندازه گیری فشار خون", InMinutes(600).TimeOfDay);
            // The first reminder's alarm is found through the body extra, which holds the
            // comments.
            var first = Alarms.Single(a => a.Operation.Intent.GetStringExtra("body") == "انسولین شب");

            Phone.TapText("انسولین شب");
            Phone.WaitForPage<EditReminderPage>();
            // This moves the reminder from 120 to 180 minutes ahead.
            Phone.Set("SelectedTime", InMinutes(180).TimeOfDay);
            Phone.Tap("SaveReminderCommand");
            Phone.WaitForPage<RemindersPage>();

            // There are still two distinct request codes, so editing replaced the reminder's alarm
            // instead of adding a second one.
            Assert.Equal(2, Alarms.Select(a => a.Operation.RequestCode).Distinct().Count());
            var moved = Alarms.Single(a => a.Operation.RequestCode == first.Operation.RequestCode);
            // The alarm moved by 3,600,000 ms, one hour (180 − 120 minutes), within ±2 s.
            Assert.InRange(moved.TriggerAtMillis - first.TriggerAtMillis - 3_600_000, -2000, 2000);

            // Cancelling all reminders leaves none of their alarms set.
            Assert.True(((App)Xamarin.Forms.Application.Current).Container.Resolve<INotificationAlarmService>().CancelAllAlarms());
            Assert.Empty(Alarms);
        }
    }
}
