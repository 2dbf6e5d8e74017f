/*
 * Runs end-to-end sync scenarios on the simulated phone against the shared server. The scenarios
 * cover pulling user and reference data into Realm at login, a failing startup sync that offers
 * retry and logout, a manual sync that pushes records, and the home page's periodic sync.
 * AddUnsyncedWeight writes a local Weight for the current user. The push tests then poll the
 * server's store for that record's id. Each test logs in first, so Helpers.Settings.CurrentUserId
 * is set before records are written.
 */
namespace JalviVo.Tests
{
    using System;
    using System.Linq;
    using Android.App;
    using JalviVo.Models;
    using JalviVo.Views;
    using Realms;
    using Xamarin.Forms.Platform.Android;
    using Xunit;

    [Collection("server")]
    public class SyncTests
    {
        private readonly ServerFixture server;

        public SyncTests(ServerFixture server) => this.server = server;

        /// <summary>
        /// Writes through the app's own Realm configuration. When id is null, the Id the Weight
        /// initializer generated is kept.
        /// </summary>
        private static Weight AddUnsyncedWeight(string id = null)
        {
            var realm = Realm.GetInstance(App.RealmConfiguration);
            var weight = new Weight { UserId = Helpers.Settings.CurrentUserId, Value = 71.2, MeasuermentDate = DateTimeOffset.Now };
            weight.Id = id ?? weight.Id;
            realm.Write(() => realm.Add(weight));
            return weight;
        }

        [Fact]
        public void LoginPullsTheUsersDataAndTheReferenceData()
        {
            Phone.LogIn(server);

            var realm = Realm.GetInstance(App.RealmConfiguration);
            // Codes are sorted before comparing, so storage order doesn't matter, but exactly
            // these eight must be present.
            Assert.Equal(new[] { "101", "201", "301", "401", "501", "601", "701", "801" },
                realm.All<TestState>().ToList().Select(state => state.Code).OrderBy(code => code));
            // Exactly one profile must belong to the logged-in user; profiles of other users don't
            // fail the check.
            Assert.Single(realm.All<UserProfile>().ToList(), profile => profile.UserId == Helpers.Settings.CurrentUserId);
        }

        [Fact]
        public void FailedStartupSyncOffersRetryAndLogout()
        {
            Phone.LogIn(server);
            // A record the server refuses (its id is no GUID) makes the next startup sync fail.
            AddUnsyncedWeight("not-a-guid");

            // keepData restarts the app without clearing local Realm data, so the refused record
            // is still there to sync.
            Phone.Start(server, keepData: true);
            Phone.OpenLoginPage();
            Phone.SubmitLogin("demo", "demo123");

            // Phone.Answer returns the sheet it answered, so its title can be checked afterwards.
            var sheet = Phone.Answer(Strings.Resources.Retry);
            Assert.Equal(Strings.Resources.SyncFailed, sheet.Title);
            Phone.Answer(Strings.Resources.Logout);
            Phone.WaitForPage<LoginByPhoneNumberPage>();
        }

        [Fact]
        public void ManualSyncShowsItsProgressPageAndPushesTheRecords()
        {
            Phone.LogIn(server);
            var weight = AddUnsyncedWeight();

            Phone.Tap("SyncCommand");

            // The record's own id is looked up, so only this weight counts as pushed.
            Phone.WaitUntil(() => server.Store.Find("Weight", weight.Id) != null, 20, "the weight to reach the server");
            Phone.WaitForPage<HomePage>();
            // The progress page is already gone once HomePage is back, so FormsPlatform.History is
            // checked to show it was shown.
            Assert.Contains(FormsPlatform.History, page => page is ManualSyncPage);
        }

        [Fact]
        public void HomePageSyncsEveryTwoMinutes()
        {
            Phone.LogIn(server);
            var weight = AddUnsyncedWeight();

            // Shown again, the home page starts no second timer.
            Phone.WaitUntil(() => Xamarin.Forms.Forms.RunningTimers > 0, 20, "the home page's timer");
            // The count after the first showing is the baseline for returning to the page.
            var timers = Xamarin.Forms.Forms.RunningTimers;
            Phone.TapText("فشار خون");
            Phone.WaitForPage<BloodPressureOverviewPage>();
            AndroidHost.PressBack();
            Phone.WaitForPage<HomePage>();
            Assert.Equal(timers, Xamarin.Forms.Forms.RunningTimers);

            // Two minutes of the device's clock pass in a fifth of a second.
            Xamarin.Forms.Forms.TimerSpeed = 600;
            Phone.TapMenu("صفحه اصلی");

            // Nothing else here triggers a sync, so only the home page's interval sync can bring
            // this weight to the server.
            Phone.WaitUntil(() => server.Store.Find("Weight", weight.Id) != null, 20, "the interval sync to push the weight");
        }
    }
}
