/*
 * Drives the app as a user would through login by password or by phone code, registration,
 * password reset and change, profile editing, logout, a rejected token and the back button. Each
 * test checks both what the phone shows and what the shared test server and local storage hold.
 * Every test runs against one ServerFixture: Phone starts the app or logs it in against the
 * fixture's BaseUri. Assertions then read Realm through App.RealmConfiguration, Helpers.Settings
 * or server.Store. A test that points the app at another server or cuts the network sets it back
 * before it ends, so later tests still reach the fixture.
 */
namespace JalviVo.Tests
{
    using System.Linq;
    using Android.App;
    using JalviVo.Views;
    using Realms;
    using Xunit;

    /// <summary>
    /// xUnit never runs tests of one collection in parallel, so these tests take turns on the same
    /// server and the same app state.
    /// </summary>
    [Collection("server")]
    public class AccountTests
    {
        private readonly ServerFixture server;

        public AccountTests(ServerFixture server) => this.server = server;

        [Fact]
        public void LogInWithUserNameAndPasswordSyncsAndOpensHome()
        {
            // Phone.LogIn with no credentials signs in as the seeded demo user; the user name
            // asserted below depends on that.
            Phone.LogIn(server);

            // Single fails on zero or several rows, so sync must have stored exactly one user
            // locally.
            var user = Realm.GetInstance(App.RealmConfiguration).All<Models.User>().Single();
            Assert.Equal("demo", user.UserName);
            // The session id the app keeps must be the id of the synced record, not just any
            // value.
            Assert.Equal(user.Id, Helpers.Settings.CurrentUserId);
        }

        [Fact]
        public void LogInWithPhoneNumberAndTheCodeTheSmsRetrieverDelivers()
        {
            Phone.Start(server);
            Phone.WaitForPage<LoginByPhoneNumberPage>();
            Phone.Type("PhoneNumber", "09123334455");
            Phone.Tap("LoginCommand");
            Phone.WaitForPage<VerificationCodePage>();

            // Last takes the newest message to this number in case the store holds several.
            var sms = server.Store.SentSms.Last(message => message.Phone == "09123334455");
            // DeliverSms must report that something received the message; the app then reads the
            // code itself, with nothing typed on the verification page.
            Assert.True(AndroidHost.DeliverSms(sms.Text));

            Phone.WaitForPage<HomePage>();
            var user = Realm.GetInstance(App.RealmConfiguration).All<Models.User>().Single();
            Assert.Equal("09123334455", user.UserName);
        }

        [Fact]
        public void WrongCodeIsRefused()
        {
            Phone.Start(server);
            Phone.WaitForPage<LoginByPhoneNumberPage>();
            Phone.Type("PhoneNumber", "09123334466");
            Phone.Tap("LoginCommand");
            Phone.WaitForPage<VerificationCodePage>();
            // The sent code is read only so the code set next can differ from it: 1111 is used
            // unless the sent code is 1111, and then 2222.
            var code = server.Store.SentSms.Last(message => message.Phone == "09123334466").Code;

            ((ViewModels.VerificationCodePageViewModel)Phone.CurrentPage.BindingContext).VerificationCode = code == "1111" ? "2222" : "1111";

            // Answer presses the alert's button and returns the alert; the refused code must leave
            // the user on the verification page.
            Assert.Equal("کد تایید صحیح نمی باشد", Phone.Answer("تایید").Message);
            Assert.IsType<VerificationCodePage>(Phone.CurrentPage);
        }

        [Fact]
        public void WrongOrMissingPasswordShowsTheMessagesAndOfflineLoginUsesTheStoredHash()
        {
            Phone.Start(server);
            Phone.OpenLoginPage();

            Phone.Type("UserName", "demo");
            Phone.Tap("LoginCommand");
            // With only the user name typed, the empty password is refused before any request is
            // made.
            Assert.Contains(Strings.Resources.PasswordCannotBeEmpty, Phone.Answer(Strings.Resources.Ok).Message);

            Phone.Type("Password", "wrong");
            Phone.Tap("LoginCommand");
            // A typed but wrong password reaches the server and comes back with the
            // incorrect-credentials message.
            Assert.Equal(Strings.Resources.UserOrPassIsIncorrect, Phone.Answer(Strings.Resources.Ok).Message);

            Phone.Type("Password", "demo123");
            // Signed in, but the server fails to give the user's record: the user is told.
            using (var failing = new FailingServer(500, "خطای سرور", signsIn: true))
            {
                // The failing server signs the user in but fails the next request, so the error
                // shown is the unknown-issue one, not a credentials message.
                Phone.PointAt(failing.BaseUri);
                Phone.Tap("LoginCommand");
                Assert.Equal(Strings.Resources.UnkownIssue, Phone.Answer(Strings.Resources.Ok).Message);
                // The app is pointed back at the fixture before the failing server is disposed, so
                // the retry below reaches the real server.
                Phone.PointAt(server.BaseUri);
            }

            // The password typed earlier is still in the field, so this tap retries the same
            // credentials against the working server.
            Phone.Tap("LoginCommand");
            Phone.WaitForPage<HomePage>();

            // The next day without Internet: the stored token and the user's hash let the user in.
            Phone.Start(server, keepData: true);
            // With no network the login must succeed from what the first login stored. The finally
            // block restores Internet whatever happens, because later tests need the network.
            Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.None;
            try
            {
                Phone.OpenLoginPage();
                Phone.SubmitLogin("demo", "demo123");
                Phone.WaitForPage<HomePage>();
            }
            finally
            {
                Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.Internet;
            }
        }

        [Fact]
        public void RegisterCreatesAnAccountThatCanLogIn()
        {
            Phone.Start(server);
            Phone.OpenLoginPage();
            Phone.Tap("RegisterUserCommand");
            Phone.WaitForPage<RegisterPage>();

            Phone.Type("LastName", "رضایی");
            Phone.Type("UserName", "reza");
            Phone.Type("Email", "reza@example.com");
            Phone.Type("Password", "secret1");
            Phone.Type("ConfirmPassword", "secret1");
            Phone.Type("PhoneNumber", "09125556677");
            Phone.Tap("RegisterCommand");
            Phone.Answer(Strings.Resources.Ok);

            Phone.WaitForPage<LoginPage>();
            // The email is read from the server's store, which proves the registration reached the
            // server and not only the app.
            Assert.Equal("reza@example.com", (string)server.Store.FindUserByName("reza")["Email"]);
            // The same credentials must then work for a normal login.
            Phone.SubmitLogin("reza", "secret1");
            Phone.WaitForPage<HomePage>();
        }

        [Fact]
        public void ResetPasswordSendsTheMailToAKnownAddress()
        {
            Phone.Start(server);
            Phone.OpenLoginPage();
            Phone.Tap("ResetPasswordCommand");
            Phone.WaitForPage<ResetPasswordPage>();
            // The mail count is taken first because the store still holds mails sent by earlier
            // tests.
            var mailsBefore = server.Store.SentMails.Count;

            Phone.Type("Email", "nobody@example.com");
            Phone.Tap("ResetPasswordCommand");
            Phone.Answer(Strings.Resources.Ok);
            // An unknown address still gets an Ok alert, but no mail is sent.
            Assert.Equal(mailsBefore, server.Store.SentMails.Count);

            Phone.Type("Email", "demo@example.com");
            Phone.Tap("ResetPasswordCommand");
            Phone.Answer(Strings.Resources.Ok);
            // A known address adds exactly one mail, after which the app returns to the login
            // page.
            Assert.Equal(mailsBefore + 1, server.Store.SentMails.Count);
            Phone.WaitForPage<LoginPage>();
        }

        [Fact]
        public void ChangePasswordMakesTheOldOneStopWorking()
        {
            // A user of its own keeps this password change from breaking the demo login that other
            // tests use.
            server.Register("demo2", "pass222");
            Phone.LogIn(server, "demo2", "pass222");
            Phone.TapMenu("پروفایل", "تغییر رمز عبور");
            Phone.WaitForPage<ChangePasswordPage>();

            Phone.Type("CurrentPassword", "pass222");
            Phone.Type("NewPassword", "pass333");
            Phone.Type("ConfirmNewPassword", "pass333");
            // A new password changed after its confirmation no longer matches it.
            Phone.Type("NewPassword", "pass334");
            Phone.Tap("ChangePasswordCommand");
            // This message is shown only because the new password was changed after its
            // confirmation; the tap after restoring the matching value succeeds.
            Assert.Contains(Strings.Resources.ConfirmPasswordMustMatchPassword, Phone.Answer(Strings.Resources.Ok).Message);
            Phone.Type("NewPassword", "pass333");
            Phone.Tap("ChangePasswordCommand");
            Phone.WaitForPage<HomePage>();

            // The server is checked directly, outside the app: the old password is now refused and
            // the new one accepted. Result blocks because this test is synchronous.
            var authentication = new AspNetIdentityAuthenticationService.AuthenticationService();
            var tokenUri = new System.Uri(server.BaseUri, "oauth/token");
            Assert.Equal(AspNetIdentityAuthenticationService.Enums.AuthenticationStatus.UserOrPassIsIncorrect,
                authentication.LoginAsync(tokenUri, "demo2", "pass222").Result.Status);
            Assert.Equal(AspNetIdentityAuthenticationService.Enums.AuthenticationStatus.Ok,
                authentication.LoginAsync(tokenUri, "demo2", "pass333").Result.Status);
        }

        [Fact]
        public void EditedProfileReachesTheServerAndComesBackBySync()
        {
            Phone.LogIn(server);
            Phone.TapMenu("پروفایل", "مشخصات من");
            Phone.WaitForPage<UserProfilePage>();

            Phone.Type("Height", "182");
            Phone.Tap("SaveCommand");
            Phone.WaitForPage<HomePage>();

            Assert.Equal(182, (int)server.Store.ProfileOf(Helpers.Settings.CurrentUserId)["Height"]);
            // The height must reach the server's profile and also come back into the local Realm
            // through sync.
            Assert.Equal(182, Realm.GetInstance(App.RealmConfiguration).All<Models.UserProfile>().Single().Height);
        }

        [Fact]
        public void LogoutPushesUnsyncedRecordsThenReturnsToTheLoginPage()
        {
            Phone.LogIn(server);
            var realm = Realm.GetInstance(App.RealmConfiguration);
            // The weight is written only to the local Realm, never sent, so the server can hold it
            // only if logout pushes it first.
            var weight = new Models.Weight { UserId = Helpers.Settings.CurrentUserId, Value = 70.5, MeasuermentDate = System.DateTimeOffset.Now };
            realm.Write(() => realm.Add(weight));

            Phone.Tap("LogoutCommand");
            Phone.Answer("بله");

            Phone.WaitForPage<LoginByPhoneNumberPage>();
            // Finding the record on the server proves logout pushed it; clearing the stored
            // credentials proves the app signed out.
            Assert.NotNull(server.Store.Find("Weight", weight.Id));
            Assert.Null(Helpers.Settings.LoginCredentials);
        }

        [Fact]
        public void RejectedTokenLogsTheUserOut()
        {
            Phone.LogIn(server);
            // The server rejects this token, and opening order history needs a server call, so the
            // app must fall back to the phone login page.
            Helpers.Settings.CurrentUserToken = "expired";

            Phone.TapMenu("پروفایل", "سوابق سفارش ها");

            Phone.WaitForPage<LoginByPhoneNumberPage>();
        }

        [Fact]
        public void BackOnTheLoginPageAsksBeforeClosingTheApp()
        {
            Phone.Start(server);
            Phone.WaitForPage<LoginByPhoneNumberPage>();

            // Declining the first question must leave the process alive.
            AndroidHost.PressBack();
            Phone.Answer("خیر");
            Assert.Empty(AndroidHost.KilledProcesses);

            AndroidHost.PressBack();
            Phone.Answer("بله");
            // Confirming the second question kills exactly one process.
            Assert.Single(AndroidHost.KilledProcesses);
        }
    }
}
