/*
 * Exercises the health-record screens end to end. Each test seeds a fresh user's data on the test
 * server, logs in, and works the pages through Phone. It then checks the visible rows, the local
 * Realm records and, after a toolbar sync, the server's stored copy. Pages fill asynchronously
 * after they open, so checks run inside Eventually, which retries them for up to ten seconds.
 * Deletes are soft: the record stays with IsDeleted set and ISV cleared, and SyncUntil waits for
 * the server's copy to carry the flag.
 */
namespace JalviVo.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Android.App;
    using JalviVo.Models;
    using JalviVo.ViewModels;
    using JalviVo.Views;
    using Newtonsoft.Json.Linq;
    using Realms;
    using Xamarin.Forms;
    using Xunit;
    using static JalviVo.Tests.ServerFixture;
    using R = JalviVo.Strings.Resources;

    /// <summary>
    /// The health record jobs (issue 8), each from the app's start: the home dashboard and menu,
    /// blood glucose and HbA1c, blood pressure, weight and migraine.
    /// </summary>
    [Collection("server")]
    public class HealthRecordTests
    {
        /// <summary>
        /// These are catalogue device ids used as MedicalDeviceId for seeded user devices. The
        /// first is a second active blood-pressure device; the second is the only device on the
        /// weight page, which makes it the preselected one.
        /// </summary>
        private const string BeurerMonitor = "99df0444-6e04-4654-94cd-779bb70878ca";
        private const string BeurerScale = "66030ee2-5f5b-4e91-9f49-a5dcc3ed90af";

        /// <summary>
        /// This is the fixture shared by the "server" collection, used for seeding, logins and
        /// reading the server's store.
        /// </summary>
        private readonly ServerFixture server;

        public HealthRecordTests(ServerFixture server) => this.server = server;

        /// <summary>
        /// Each access calls Realm.GetInstance with the app's configuration, so tests read the same
        /// database the app writes.
        /// </summary>
        private static Realm Db => Realm.GetInstance(App.RealmConfiguration);

        /// <summary>
        /// The first visible MainPage is the drawer host; setting its IsPresented opens the menu.
        /// </summary>
        private static MainPage Main => Xamarin.Forms.Platform.Android.FormsPlatform.VisiblePages.OfType<MainPage>().First();

        [Fact]
        public void HomeDashboardShowsWeightHeightAndBmiAndItsTilesOpenTheirPages()
        {
            // The latest weight is taken yesterday at 08:30, the time the dashboard is expected to
            // show.
            var measured = DateTime.Today.AddDays(-1).AddHours(8.5);
            server.LogInAsNewUser(user =>
            {
                // The height is written into the server's profile before login, so the first sync
                // brings it.
                SetHeight(user, 175);
                // The older 80 kg reading is three days earlier than the 70 kg one. Only the
                // latest, 70, appears as the current weight.
                server.Seed("Weight", user, new { Value = 80.0, MeasuermentTime = new DateTimeOffset(measured.AddDays(-3)) });
                server.Seed("Weight", user, new { Value = 70.0, MeasuermentTime = new DateTimeOffset(measured) });
            });

            // BMI is 70 / 1.75² = 70 / 3.0625 = 22.857. It is shown rounded as 22.86 and falls in
            // the normal band.
            Eventually(() =>
            {
                Assert.Equal("70", Phone.Text("CurrentWeight"));
                Assert.Equal("08:30", Phone.Find<Label>(label => label.Text == "08:30").Text);
                Assert.Equal("175", Phone.Text("Height"));
                Assert.Equal("22.86", Phone.Text("BMI"));
                Assert.Equal("طبیعی", Phone.Text("BMIStatus"));
            });

            // NavigateToCommand takes the page name as its parameter, here from the weight tile,
            // and back returns to home.
            Phone.Tap("NavigateToCommand", "WeightPage");
            Phone.WaitForPage<WeightPage>();
            AndroidHost.PressBack();
            Phone.WaitForPage<HomePage>();
            // OpensEach taps each dashboard label and expects the paired page type.
            Phone.OpensEach(new[]
            {
                ("قند خون", typeof(BloodGlucoseOverviewPage)), ("وزن", typeof(WeightOverviewPage)), ("فشار خون", typeof(BloodPressureOverviewPage)),
                ("حملات میگرنی", typeof(MigraneAttackPage)), ("تجهیزات پزشکی من", typeof(MedicalDevicesPage)), ("دانستنی های سلامت", typeof(ArticlesPage)),
                ("یادآوری ها", typeof(RemindersPage)), ("مشخصات من", typeof(UserProfilePage)), ("سوابق سفارش", typeof(OrdersPage)),
                ("درباره ما", typeof(AboutRalronexOverviewPage)),
            });

            Phone.Tap("NavigateToCommand", "AllChartsOverviewPage");
            Phone.WaitForPage<AllChartsOverviewPage>();
        }

        [Fact]
        public void DrawerMenuShowsTheUsersNameAndEachItemOpensItsPage()
        {
            Phone.LogIn(server);

            Main.IsPresented = true;
            Eventually(() => Assert.Equal("Sara Ahmadi", Phone.Text("CurrentUserFullName")));
            var menu = Phone.Find<Syncfusion.ListView.XForms.SfListView>();
            // The drawer lists its items in 13 groups.
            Assert.Equal(13, menu.DataSource.Groups.Count());

            foreach (var item in ((MainPageViewModel)Main.BindingContext).MenuItems.ToList())
            {
                // The group name is the GroupTitle text after its first space. With no space,
                // IndexOf gives −1 and the whole title is used.
                var group = item.GroupTitle.Substring(item.GroupTitle.IndexOf(' ') + 1).Trim();
                // An item with an empty title is opened by its group entry alone, so TapMenu gets
                // null for the item.
                Phone.TapMenu(group, item.Title == "" ? null : item.Title);
                Phone.WaitUntil(() => Phone.CurrentPage.GetType().Name == item.PageName, 20, $"{group}/{item.Title} to open {item.PageName}");
                // Modal pages sit over the menu, so they are closed with back before the next item
                // is tapped.
                if (item.IsModal)
                {
                    AndroidHost.PressBack();
                    Phone.WaitUntil(() => Phone.CurrentPage.GetType().Name != item.PageName, 20, $"{item.PageName} to close");
                }
            }
        }

        [Fact]
        public void GlucoseOverviewShowsTheFiveLatestReadingsAndOpensOneInItsDaysLog()
        {
            server.LogInAsNewUser(user =>
            {
                // Six readings are seeded, one per day going back from yesterday: values 91 to 96
                // at 07:00.
                for (var day = 1; day <= 6; day++)
                {
                    server.Seed("BloodGlucose", user, server.Reading("101", 90 + day, DateTime.Today.AddDays(-day).AddHours(7)));
                }
            });

            Phone.TapText("قند خون");
            Phone.WaitForPage<BloodGlucoseOverviewPage>();
            // The overview keeps the five newest readings, newest first: 91 (yesterday) through
            // 95. The oldest, 96, is left out.
            Eventually(() => Assert.Equal(new[] { 91.0, 92, 93, 94, 95 }, Shown<BloodGlucose>().Select(reading => reading.Value)));
            Assert.True(Phone.Find<Label>(label => label.FormattedText?.ToString().Contains("پنج رکورد اخیر") == true).IsVisible);
            var latest = Shown<BloodGlucose>().First();
            AssertShows(Phone.Row(latest), "91");

            // The edit command takes the reading as its parameter.
            Phone.Tap("EditBloodGlucoseCommand", latest);
            Phone.WaitForPage<EditBloodGlucosePage>();
            Eventually(() => Assert.Equal(91.0, Phone.Value("BloodAmount")));
            Phone.Tap("CancelCommand");
            // Cancel leads to the day's log for the reading's date, yesterday, and not back to the
            // overview.
            Phone.WaitForPage<DailyBloodGlucosePage>();
            Assert.Equal(DateTime.Today.AddDays(-1), Phone.Value("TestDate"));
            Eventually(() => Assert.Equal(91.0, Slot("101").Value));

            AndroidHost.PressBack();
            Phone.WaitForPage<BloodGlucoseOverviewPage>();
            Phone.TapText("قند خون من");
            Phone.WaitForPage<BloodGlucosePage>();
            // The full list shows all six readings, unlike the overview's five.
            Eventually(() => Assert.Equal(6, Shown<BloodGlucose>().Count()));
        }

        [Fact]
        public void GlucoseListShowsAllReadingsNewestFirstAndDeletesOne()
        {
            server.LogInAsNewUser(user =>
            {
                server.Seed("BloodGlucose", user, server.Reading("101", 110, DateTime.Today.AddDays(-1).AddHours(8)));
                server.Seed("BloodGlucose", user, server.Reading("201", 150, DateTime.Today.AddDays(-2).AddHours(10)));
                server.Seed("BloodGlucose", user, server.Reading("101", 99, DateTime.Today.AddDays(-3).AddHours(8)));
            });

            Phone.TapMenu("قند خون", "قند خون من");
            Phone.WaitForPage<BloodGlucosePage>();
            // The list shows all three readings newest first, whatever their test state.
            Eventually(() => Assert.Equal(new[] { 110.0, 150, 99 }, Shown<BloodGlucose>().Select(reading => reading.Value)));
            var reading = Shown<BloodGlucose>().ElementAt(1);

            Phone.Tap("DeleteCommand", reading);
            // Answering no keeps all three rows.
            Assert.Equal(R.AreYouSureToDeleteThisRecord, Phone.Answer(R.No).Message);
            Assert.Equal(3, Shown<BloodGlucose>().Count());
            Phone.Tap("DeleteCommand", reading);
            Phone.Answer(R.Yes);

            Eventually(() => Assert.Equal(new[] { 110.0, 99 }, Shown<BloodGlucose>().Select(shown => shown.Value)));
            // The record is still in Realm, now marked soft-deleted.
            AssertSoftDeleted(Db.Find<BloodGlucose>(reading.Id));
            SyncUntil(() => (bool)server.Store.Find("BloodGlucose", reading.Id).Data["IsDeleted"], "the deletion to reach the server");
        }

        [Fact]
        public void GlucoseReadingIsRecordedAndEditedThroughTheDaysLog()
        {
            // The seed callback fills in the device id, so it can be compared with what is stored
            // later.
            var device = "";
            server.LogInAsNewUser(user => device = server.Seed("UserMedicalDevice", user, new { IsActive = true, MedicalDeviceId = AccuChek }));
            Phone.TapMenu("قند خون", "قند خون من");
            Phone.WaitForPage<BloodGlucosePage>();
            Phone.Tap("NewBloodGlucoseCommand");
            Phone.WaitForPage<DailyBloodGlucosePage>();
            // A new day's log shows eight slots, all empty (Value −1).
            Eventually(() => Assert.Equal(8, Shown<BloodGlucose>().Count(slot => slot.Value == -1)));

            // Opening slot 401 preselects its test state and the user's only active device.
            Phone.Tap("EditBloodGlucoseCommand", Slot("401"));
            Phone.WaitForPage<EditBloodGlucosePage>();
            Eventually(() => Assert.Equal("بعد از ناهار", ((TestState)Phone.Value("SelectedTestState")).Name));
            Assert.Equal("Accu-Chek - Active", ((UserMedicalDeviceViewModel)Phone.Value("SelectedDevice")).DeviceTitle);
            Phone.Tap("SaveCurrentTestCommand");
            // Saving without a glucose value is refused.
            Assert.Contains("مقدار قند خون را وارد نمایید", Phone.Answer(R.Ok).Message);
            Phone.Set("TestTime", new TimeSpan(13, 30, 0));
            Phone.Set("BloodAmount", 145);
            Phone.Set("RegularInsulin", 4);
            // No NPH insulin type is picked, yet one is stored as a default.
            Phone.Pick("RegularInsulinType", "نوورپید (NovoRapid)");
            Phone.Set("NPHInsulin", 10);
            Phone.Type("Description", "بعد از پیاده روی");
            Phone.Tap("SaveCurrentTestCommand");

            Phone.WaitForPage<DailyBloodGlucosePage>();
            // The row then shows the state's name, the value and the time.
            Eventually(() => AssertShows(Phone.Row(Slot("401")), "بعد از ناهار", "145", "13:30"));
            Phone.Tap("EditBloodGlucoseCommand", Slot("401"));
            Phone.WaitForPage<EditBloodGlucosePage>();
            Eventually(() => Assert.Equal(145.0, Phone.Value("BloodAmount")));
            Phone.Set("BloodAmount", 150);
            // It was taken after dinner after all.
            Phone.Pick("SelectedTestState", "بعد از شام");
            // The test state changes together with the value, so the entry must move from slot 401
            // to slot 601.
            Phone.Tap("SaveCurrentTestCommand");
            Phone.WaitForPage<DailyBloodGlucosePage>();
            Eventually(() => Assert.Equal(150.0, Slot("601").Value));

            // There is still a single record, so editing changed it rather than adding another.
            var reading = Db.All<BloodGlucose>().Single();
            // 13:30 today, which is today plus 13.5 hours.
            Assert.Equal(DateTime.Today.AddHours(13.5), reading.TestDate.LocalDateTime);
            Assert.Equal(("601", 4.0, "نوورپید (NovoRapid)", 10.0, "ان پی اچ (Insulatard)", device), (reading.TestState.Code, reading.RegularInsulin.Value, reading.RegularInsulinType.Name, reading.NPHInsulin.Value, reading.NphInsulinType.Name, reading.UserMedicalDeviceId));
            // The after-meal range of 70 to 180 is stored with the reading, and ISV is false after
            // the local change.
            Assert.Equal(("بعد از پیاده روی", 70, 180, false), (reading.Description, reading.MinimumAfterMeal, reading.MaximumAfterMeal, reading.ISV));
            // The wait ends only when the server's copy holds the edited value 150, not merely
            // when it exists.
            SyncUntil(() => (double?)server.Store.Find("BloodGlucose", reading.Id)?.Data["Value"] == 150, "the reading to reach the server");
            var stored = server.Store.Find("BloodGlucose", reading.Id).Data;
            Assert.Equal((reading.TestStateId, 4.0, reading.RegularInsulinTypeId, device), ((string)stored["TestStateId"], (double)stored["RegularInsulin"], (string)stored["RegularInsulinTypeId"], (string)stored["UserMedicalDeviceId"]));
        }

        [Fact]
        public void HbA1cIsRecordedThroughTheDaysLogWithItsEstimatedGlucose()
        {
            server.LogInAsNewUser();
            Phone.TapText("قند خون");
            Phone.WaitForPage<BloodGlucoseOverviewPage>();
            Phone.TapText("افزودن قند خون جدید");
            Phone.WaitForPage<DailyBloodGlucosePage>();
            Eventually(() => Assert.Equal(-1, Slot("801").Value));

            Phone.Tap("EditBloodGlucoseCommand", Slot("801"));
            // Slot 801 opens the HbA1c page instead of the glucose one.
            Phone.WaitForPage<EditHbA1cPage>();
            Phone.Tap("SaveCommand");
            Assert.Contains("مقدار HbA1c را وارد کنید", Phone.Answer(R.Ok).Message);
            Phone.Set("HbA1c", 7);
            // An HbA1c of 7 yields an estimated glucose of 154.41, shown before saving and later
            // stored as the reading's Value.
            Assert.Equal("154.41", Phone.Text("BloodGlucose"));
            Phone.Type("Description", "آزمایشگاه");
            Phone.Tap("SaveCommand");

            Phone.WaitForPage<DailyBloodGlucosePage>();
            Eventually(() => AssertShows(Phone.Row(Slot("801")), "HbA1c", "7"));
            var reading = Db.All<BloodGlucose>().Single();
            // The HbA1c entry is dated today at noon.
            Assert.Equal(("801", 7.0, 154.41, DateTime.Today.AddHours(12)), (reading.TestState.Code, reading.HbA1c.Value, reading.Value, reading.TestDate.LocalDateTime));
            // The range 4 to 6.5 is saved with the entry.
            Assert.Equal((4.0, 6.5, "آزمایشگاه"), (reading.MinimumHbA1c.Value, reading.MaximumHbA1c.Value, reading.Description));
            SyncUntil(() => server.Store.Find("BloodGlucose", reading.Id) != null, "the HbA1c to reach the server");
            Assert.Equal(7.0, (double)server.Store.Find("BloodGlucose", reading.Id).Data["HbA1c"]);
        }

        [Fact]
        public void DaysLogBrowsesToAnotherDateAndDeletesAnEntry()
        {
            var id = "";
            // The reading is seeded yesterday at 07:30, and its id is kept for the soft-delete
            // checks.
            server.LogInAsNewUser(user => id = server.Seed("BloodGlucose", user, server.Reading("101", 95, DateTime.Today.AddDays(-1).AddHours(7.5))));
            Phone.TapText("قند خون");
            Phone.WaitForPage<BloodGlucoseOverviewPage>();
            Phone.TapText("افزودن قند خون جدید");
            Phone.WaitForPage<DailyBloodGlucosePage>();
            // The log opens on today, so yesterday's reading is not yet in slot 101.
            Eventually(() => Assert.Equal(-1, Slot("101").Value));

            // Changing the date reloads the slots for that day.
            Phone.Set("TestDate", DateTime.Today.AddDays(-1));
            Eventually(() => Assert.Equal(95, Slot("101").Value));
            AssertShows(Phone.Row(Slot("101")), "95", "07:30");
            Phone.Tap("DeleteBloodGlucoseCommand", Slot("101"));
            Assert.Equal(R.AreYouSureToDeleteThisRecord, Phone.Answer(R.Yes).Message);

            // The slot is empty again once its entry is deleted.
            Eventually(() => Assert.Equal(-1, Slot("101").Value));
            AssertSoftDeleted(Db.Find<BloodGlucose>(id));
            SyncUntil(() => (bool)server.Store.Find("BloodGlucose", id).Data["IsDeleted"], "the deletion to reach the server");
        }

        [Fact]
        public void BloodPressureIsRecordedEditedListedAndDeleted()
        {
            var (old, device) = ("", "");
            server.LogInAsNewUser(user =>
            {
                // The old reading is 140/90, seated, ten days back, and is the one deleted later.
                old = server.Seed("BloodPressure", user, new { TestDate = new DateTimeOffset(DateTime.Today.AddDays(-10).AddHours(9)), SbValue = 140, DbValue = 90, HeartRate = 80, TestSituationId = server.SharedId("TestSituation", "Name", "نشسته") });
                device = server.Seed("UserMedicalDevice", user, new { IsActive = true, MedicalDeviceId = OmronM3 });
                // With this, the user has two active devices.
                server.Seed("UserMedicalDevice", user, new { IsActive = true, MedicalDeviceId = BeurerMonitor });
            });
            Phone.TapText("فشار خون");
            Phone.WaitForPage<BloodPressureOverviewPage>();
            Eventually(() => Assert.Equal(new[] { 140 }, Shown<BloodPressure>().Select(reading => reading.SbValue)));

            Phone.TapText("افزودن فشار خون جدید");
            Phone.WaitForPage<EditBloodPressurePage>();
            // The situation defaults to seated, and with two active devices none is preselected.
            Eventually(() => Assert.Equal("نشسته", Phone.Value("SelectedTestSituation")?.ToString()));
            Assert.Null(Phone.Value("SelectedDevice"));
            Phone.Tap("SaveBloodPressureCommand");
            var message = Phone.Answer(R.Ok).Message;
            // Both missing pressure values are reported in a single message.
            Assert.Contains("مقدار فشار خون بالا نمیتواند خالی باشد", message);
            Assert.Contains("مقدار فشار خون پایین نمیتواند خالی باشد", message);
            Phone.Set("SbValue", 125);
            Phone.Set("DbValue", 82);
            Phone.Set("HeartRate", 71);
            Phone.Pick("SelectedTestSituation", "ایستاده");
            Phone.Pick("SelectedDevice", "Omron - M3");
            // The time is 18:15, which the stored TestDate shows as today plus 18.25 hours.
            Phone.Set("TestTime", new TimeSpan(18, 15, 0));
            Phone.Type("Comments", "بعد از ورزش");
            Phone.Tap("SaveBloodPressureCommand");

            Phone.WaitForPage<BloodPressureOverviewPage>();
            // The new reading is listed before the older one.
            Eventually(() => Assert.Equal(new[] { 125, 140 }, Shown<BloodPressure>().Select(reading => reading.SbValue)));
            var reading = Shown<BloodPressure>().First();
            // The row shows systolic, a slash, diastolic and the heart rate as separate texts.
            AssertShows(Phone.Row(reading), "125", "/", "82", "71");
            Phone.Tap("EditCommand", reading);
            Phone.WaitForPage<EditBloodPressurePage>();
            // SbValue is bound as a decimal, hence 125m.
            Eventually(() => Assert.Equal(125m, Phone.Value("SbValue")));
            Assert.Equal("Omron - M3", ((UserMedicalDeviceViewModel)Phone.Value("SelectedDevice")).DeviceTitle);
            Phone.Set("SbValue", 130);
            Phone.Tap("SaveBloodPressureCommand");
            Phone.WaitForPage<BloodPressureOverviewPage>();

            Phone.TapText("فشار خون من");
            Phone.WaitForPage<BloodPressurePage>();
            Eventually(() => Assert.Equal(new[] { 130, 140 }, Shown<BloodPressure>().Select(shown => shown.SbValue)));
            // Last is the older seeded reading.
            Phone.Tap("DeleteCommand", Shown<BloodPressure>().Last());
            Phone.Answer(R.Yes);
            Eventually(() => Assert.Equal(new[] { 130 }, Shown<BloodPressure>().Select(shown => shown.SbValue)));

            AssertSoftDeleted(Db.Find<BloodPressure>(old));
            // reading was taken from the list before the edit, yet it must read 130, so the item
            // the list bound reflects the saved change.
            Assert.Equal((130, 82, 71, "ایستاده", "بعد از ورزش", device, DateTime.Today.AddHours(18.25)),
                (reading.SbValue, reading.DbValue, reading.HeartRate.Value, reading.TestSituation.Name, reading.Comments, reading.UserMedicalDeviceId, reading.TestDate.LocalDateTime));
            // The wait covers both the edit and the old reading's deletion reaching the server.
            SyncUntil(() => (int?)server.Store.Find("BloodPressure", reading.Id)?.Data["SbValue"] == 130 && (bool)server.Store.Find("BloodPressure", old).Data["IsDeleted"], "the readings to reach the server");
            Assert.Equal(reading.TestSituationId, (string)server.Store.Find("BloodPressure", reading.Id).Data["TestSituationId"]);
        }

        [Fact]
        public void WeightIsRecordedEditedAndShownInTheListTheOverviewAndOnHome()
        {
            var device = "";
            // The only active device is the scale, which the new-weight page preselects.
            server.LogInAsNewUser(user => device = server.Seed("UserMedicalDevice", user, new { IsActive = true, MedicalDeviceId = BeurerScale }));
            Phone.TapMenu("وزن", "وزن من");
            Phone.WaitForPage<WeightPage>();
            Phone.Tap("AddWeightCommand");
            Phone.WaitForPage<EditWeightPage>();
            Eventually(() => Assert.Equal("Beurer - GS 410", ((UserMedicalDeviceViewModel)Phone.Value("SelectedDevice"))?.DeviceTitle));

            Phone.Tap("SaveWeightCommand");
            Assert.Contains("مقدار وزن نمیتواند خالی باشد", Phone.Answer(R.Ok).Message);
            // The weight is dated yesterday at 07:45, stored as yesterday plus 7.75 hours.
            Phone.Set("MeasurementDate", DateTime.Today.AddDays(-1));
            Phone.Set("MeasurementTime", new TimeSpan(7, 45, 0));
            Phone.Set("Weight", 68.5);
            Phone.Type("Comment", "ناشتا");
            Phone.Tap("SaveWeightCommand");

            Phone.WaitForPage<WeightPage>();
            Eventually(() => Assert.Equal(new[] { 68.5 }, Shown<Weight>().Select(weight => weight.Value)));
            AssertShows(Phone.Row(Shown<Weight>().Single()), "68.5", "ناشتا");
            Phone.Tap("EditCommand", Shown<Weight>().Single());
            Phone.WaitForPage<EditWeightPage>();
            // Weight is bound as a decimal, hence 68.5m.
            Eventually(() => Assert.Equal(68.5m, Phone.Value("Weight")));
            Phone.Set("Weight", 68);
            Phone.Tap("SaveWeightCommand");
            Phone.WaitForPage<WeightPage>();
            Eventually(() => Assert.Equal(new[] { 68.0 }, Shown<Weight>().Select(weight => weight.Value)));

            Phone.TapMenu("صفحه اصلی");
            Phone.WaitForPage<HomePage>();
            // The home page shows the latest weight without decimals, as "68".
            Eventually(() => Assert.Equal("68", Phone.Text("CurrentWeight")));
            Phone.TapText("وزن");
            Phone.WaitForPage<WeightOverviewPage>();
            Eventually(() => Assert.Equal(new[] { 68.0 }, Shown<Weight>().Select(weight => weight.Value)));

            var stored = Db.All<Weight>().Single();
            Assert.Equal((DateTime.Today.AddDays(-1).AddHours(7.75), "ناشتا", device, false), (stored.MeasuermentDate.LocalDateTime, stored.Comments, stored.UserMedicalDeviceId, stored.ISV));
            SyncUntil(() => (double?)server.Store.Find("Weight", stored.Id)?.Data["Value"] == 68, "the weight to reach the server");
            Assert.Equal(device, (string)server.Store.Find("Weight", stored.Id).Data["UserMedicalDeviceId"]);
        }

        [Fact]
        public void MigraineAttackIsRecordedWithItsConditionsEditedAndAnOtherDeleted()
        {
            var (old, oldCondition) = ("", "");
            server.LogInAsNewUser(user =>
            {
                // The old attack is seeded five days back at 16:00, mild, with one pre-attack
                // condition linked by its id.
                old = server.Seed("MigraineAttack", user, new { AttackDatetime = new DateTimeOffset(DateTime.Today.AddDays(-5).AddHours(16)), AttackSeverityId = server.SharedId("AttackSeverity", "Name", "خفیف"), Description = "حمله قبلی" });
                oldCondition = server.Seed("MigrainePreAttackCondition", user, new { MigraineAttackId = old, PreAttackConditionId = server.SharedId("PreAttackCondition", "Name", "گرسنگی") });
            });
            Phone.TapText("حملات میگرنی");
            Phone.WaitForPage<MigraneAttackPage>();
            Eventually(() => AssertShows(Phone.Row(Shown<MigraineAttack>().Single()), "خفیف", "حمله قبلی"));

            Phone.Tap("AddNewAttackCommand");
            Phone.WaitForPage<EditMigraineAttackPage>();
            // A new attack's severity defaults to a preset value.
            Eventually(() => Assert.Equal("متوسط", Phone.Value("AttackSeverity")?.ToString()));
            // Toggle flips the switches whose labels match these conditions.
            Toggle("استرس");
            Toggle("کم خوابی");
            Phone.Set("AttackTime", new TimeSpan(17, 0, 0));
            Phone.Type("Comments", "سردرد عصر");
            Phone.Tap("SaveCommand");

            Phone.WaitForPage<MigraneAttackPage>();
            Eventually(() => Assert.Equal(new[] { "متوسط", "خفیف" }, Shown<MigraineAttack>().Select(attack => attack.AttackSeverity.Name)));
            var attack = Shown<MigraineAttack>().First();
            Phone.Tap("EditCommand", attack);
            Phone.WaitForPage<EditMigraineAttackPage>();
            // The edit page shows both saved conditions on and the never-chosen one off.
            Eventually(() => Assert.True(Switch("استرس").IsToggled && Switch("کم خوابی").IsToggled && !Switch("گرسنگی").IsToggled));
            // One saved condition is turned off and a new one is turned on.
            Toggle("کم خوابی");
            Toggle("نور شدید");
            Phone.Pick("AttackSeverity", "شدید");
            Phone.Tap("SaveCommand");

            Phone.WaitForPage<MigraneAttackPage>();
            // Last is the older seeded attack.
            Phone.Tap("DeleteCommand", Shown<MigraineAttack>().Last());
            Phone.Answer(R.Yes);
            Eventually(() => Assert.Equal(new[] { "شدید" }, Shown<MigraineAttack>().Select(shown => shown.AttackSeverity.Name)));

            AssertSoftDeleted(Db.Find<MigraineAttack>(old));
            // Deleting an attack also soft-deletes the conditions linked to it.
            AssertSoftDeleted(Db.Find<MigrainePreAttackCondition>(oldCondition));
            // This collects every condition row of the new attack, deleted ones included.
            var conditions = Db.All<MigrainePreAttackCondition>().Where(condition => condition.MigraineAttackId == attack.Id).ToList();
            // A condition turned off keeps its row, soft-deleted, as the next check shows.
            Assert.Equal(new[] { "استرس", "نور شدید" }, conditions.Where(c => !c.IsDeleted).Select(c => c.PreAttackCondition.Name).OrderBy(name => name));
            Assert.Equal(new[] { "کم خوابی" }, conditions.Where(c => c.IsDeleted).Select(c => c.PreAttackCondition.Name));
            Assert.Equal((DateTime.Today.AddHours(17), "سردرد عصر"), (attack.AttackDate.LocalDateTime, attack.Description));
            // The wait lasts until every condition's IsDeleted on the server matches the local one
            // and the old attack and its condition are flagged there.
            SyncUntil(() => conditions.All(c => server.Store.Find("MigrainePreAttackCondition", c.Id)?.Data["IsDeleted"].Value<bool>() == c.IsDeleted)
                && (bool)server.Store.Find("MigrainePreAttackCondition", oldCondition).Data["IsDeleted"] && (bool)server.Store.Find("MigraineAttack", old).Data["IsDeleted"], "the attacks to reach the server");
            Assert.Equal(attack.AttackSeverityId, (string)server.Store.Find("MigraineAttack", attack.Id).Data["AttackSeverityId"]);
        }

        [Fact]
        public void BmiCategoryBandsStartAtTheirLowerBounds()
        {
            // With a height of 200 cm, BMI is weight / 4. For example, 73.96 gives 18.49
            // (underweight) and 74 gives 18.5 (normal). Each band starts at its lower bound, and
            // 25 and 30 begin the next.
            server.LogInAsNewUser(user => SetHeight(user, 200));
            var minute = 0;
            foreach (var (weight, bmi, category) in new[]
            {
                (73.96, "18.49", "کمبود وزن"), (74.0, "18.5", "طبیعی"), (99.96, "24.99", "طبیعی"),
                (100.0, "25", "اضافه وزن"), (119.96, "29.99", "اضافه وزن"), (120.0, "30", "اضافه وزن (Obese)"),
            })
            {
                // The latest weight counts: each one is measured a minute after the one before.
                var realm = Db;
                // Weights are written straight into Realm, one minute apart, and reopening home
                // makes the dashboard read the latest.
                realm.Write(() => realm.Add(new Weight { UserId = Helpers.Settings.CurrentUserId, Value = weight, MeasuermentDate = DateTimeOffset.Now.AddMinutes(++minute) }));
                Phone.TapMenu("صفحه اصلی");
                Eventually(() => Assert.Equal((bmi, category), (Phone.Text("BMI"), Phone.Text("BMIStatus"))));
            }
        }

        [Fact]
        public void EditingAReadingShowsItsDeviceSinceTurnedOff()
        {
            server.LogInAsNewUser(user =>
            {
                // The reading's device is seeded as turned off.
                var device = server.Seed("UserMedicalDevice", user, new { IsActive = false, MedicalDeviceId = OmronM3 });
                server.Seed("BloodPressure", user, new { TestDate = new DateTimeOffset(DateTime.Today.AddHours(9)), SbValue = 120, DbValue = 80, TestSituationId = server.SharedId("TestSituation", "Name", "نشسته"), UserMedicalDeviceId = device });
            });
            Phone.TapText("فشار خون");
            Phone.WaitForPage<BloodPressureOverviewPage>();
            Eventually(() => Assert.Single(Shown<BloodPressure>()));
            Phone.Tap("EditCommand", Shown<BloodPressure>().Single());
            Phone.WaitForPage<EditBloodPressurePage>();
            Eventually(() => Assert.Equal(120m, Phone.Value("SbValue")));

            // No device is on, yet the picker shows the reading's own.
            var devices = Phone.Find<Syncfusion.XForms.ComboBox.SfComboBox>(box => Phone.BoundPath(box, Syncfusion.XForms.ComboBox.SfComboBox.SelectedItemProperty) == "SelectedDevice");
            Assert.True(devices.IsVisible);
            Assert.Equal("Omron - M3", ((UserMedicalDeviceViewModel)devices.SelectedItem).DeviceTitle);
        }

        [Fact]
        public void GlucoseRowsShowLowNormalAndHighByTheReadingsOwnMealRangeAndHbA1cApart()
        {
            server.LogInAsNewUser(user =>
            {
                var hour = 0;
                // The readings cover each mark: code 101 at 65 (low), 130 (normal) and 131 (high);
                // code 201 at 175 (normal) and 181 (high); and code 801 with HbA1c 7 and value
                // 154.41.
                foreach (var (code, value) in new[] { ("101", 65.0), ("101", 130.0), ("101", 131.0), ("201", 175.0), ("201", 181.0), ("801", 154.41) })
                {
                    // Readings are one hour apart yesterday, and only the 801 reading gets an
                    // HbA1c.
                    server.Seed("BloodGlucose", user, server.Reading(code, value, DateTime.Today.AddDays(-1).AddHours(++hour), code == "801" ? 7.0 : (double?)null));
                }
            });
            Phone.TapMenu("قند خون", "قند خون من");
            Phone.WaitForPage<BloodGlucosePage>();
            Eventually(() => Assert.Equal(6, Shown<BloodGlucose>().Count()));

            // Low: a red warning; normal: a green check; high: an orange exclamation; HbA1c: its own value.
            string Mark(double value) => Phone.Texts(Phone.Row(Shown<BloodGlucose>().Single(reading => reading.Value == value)))
                .Intersect(new[] { "\uF071", "\uf14a", "\uf06a" }).SingleOrDefault();
            // From these results, 130 is the top of the normal range for 101 and 180 for 201.
            Assert.Equal(new[] { "\uF071", "\uf14a", "\uf06a", "\uf14a", "\uf06a" }, new[] { 65.0, 130, 131, 175, 181 }.Select(Mark));
            // The HbA1c row shows none of the three marks, so SingleOrDefault gives null.
            Assert.Null(Mark(154.41));
        }

        /// <summary>
        /// Pages fill themselves once shown: the check passes within a few seconds.
        /// </summary>
        private static void Eventually(Action check)
        {
            // The exception filter lets a failing check be retried every 50 ms while under ten
            // seconds. After that the filter is false and the last failure propagates.
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (true)
            {
                try
                {
                    check();
                    return;
                }
                catch (Exception) when (watch.Elapsed < TimeSpan.FromSeconds(10))
                {
                    System.Threading.Thread.Sleep(50);
                }
            }
        }

        private static IEnumerable<T> Shown<T>()
        {
            // The list is picked by whether its ItemsSource holds T, so a page with several lists
            // yields the right one. Only visible rows count, and ToList takes a snapshot.
            return Phone.Find<Syncfusion.ListView.XForms.SfListView>(list => list.ItemsSource is IEnumerable<T>).Children
                .Where(row => row.IsVisible).Select(row => row.BindingContext).OfType<T>().ToList();
        }

        /// <summary>
        /// The day's log entry of the test state with the given code (an empty slot has Value -1).
        /// </summary>
        private static BloodGlucose Slot(string code)
        {
            // Single fails if the day's log has no slot for the code or has several.
            return Shown<BloodGlucose>().Single(entry => entry.TestState.Code == code);
        }

        private static Switch Switch(string condition)
        {
            // The switch is found by a label with the condition's text in the same parent, and
            // that parent is cast to Layout<View>.
            return Phone.Find<Switch>(toggle => ((Layout<View>)toggle.Parent).Children.OfType<Label>().Any(label => label.Text == condition));
        }

        private static void Toggle(string condition)
        {
            // Reads the switch's current state and sets the opposite one.
            Switch(condition).IsToggled = !Switch(condition).IsToggled;
        }

        private static void AssertShows(View row, params string[] texts)
        {
            Assert.All(texts, text => Assert.Contains(text, Phone.Texts(row)));
        }

        /// <summary>
        /// dynamic lets one check serve any record type that has IsDeleted and ISV.
        /// </summary>
        private static void AssertSoftDeleted(dynamic record)
        {
            Assert.True(record.IsDeleted);
            Assert.False(record.ISV);
        }

        /// <summary>
        /// Syncs from the toolbar, as the user does, until the server holds what it should.
        /// </summary>
        private static void SyncUntil(Func<bool> serverHolds, string what)
        {
            Phone.Tap("SyncCommand");
            Phone.WaitUntil(serverHolds, 20, what);
            // Waiting for the sync page to close keeps the next step from acting on it.
            Phone.WaitUntil(() => !(Phone.CurrentPage is ManualSyncPage), 20, "the sync page to close");
        }

        private void SetHeight(string user, int height)
        {
            // Writes the height into the user's stored profile and hands the profile to
            // Store.Touch. Tests call this inside the login callback, before the app first syncs.
            var profile = server.Store.ProfileOf(user);
            profile["Height"] = height;
            server.Store.Touch("UserProfile", profile);
        }
    }
}
