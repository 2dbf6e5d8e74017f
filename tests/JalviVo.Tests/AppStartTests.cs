/*
 * Checks how the app starts: the phone-number login page becomes the root page with its view
 * model. It also checks that a notification launched through the splash activity while the app
 * runs opens a page showing the notification's title and message.
 */
namespace JalviVo.Tests
{
    using Android.App;
    using Android.Content;
    using JalviVo.ViewModels;
    using JalviVo.Views;
    using Xunit;

    [Collection("server")]
    public class AppStartTests
    {
        private readonly ServerFixture server;

        public AppStartTests(ServerFixture server) => this.server = server;

        [Fact]
        public void StartShowsThePhoneLoginPageAsRoot()
        {
            Phone.Start(server);

            var page = Phone.WaitForPage<LoginByPhoneNumberPage>();

            // Same rather than IsType: the page must be Application.Current.MainPage itself, the
            // root, not a page pushed on top.
            Assert.Same(page, Xamarin.Forms.Application.Current.MainPage);
            Assert.IsType<LoginByPhoneNumberPageViewModel>(page.BindingContext);
        }

        [Fact]
        public void TappedNotificationOpensTheAppAndShowsItsTitleAndMessage()
        {
            Phone.Start(server);
            Phone.WaitForPage<LoginByPhoneNumberPage>();

            // A notification's content intent launches the splash screen with its texts as extras.
            var intent = new Intent();
            intent.PutExtra("Title", "یادآوری");
            intent.PutExtra("Message", "قند خون ناشتا را اندازه بگیرید");
            // The splash activity is launched again while the app already runs, as a tapped
            // notification would launch it.
            AndroidHost.Launch(typeof(JalviVo.Droid.SplashActivity), intent);

            // The extras must reach the page's view model unchanged.
            var page = Phone.WaitForPage<NotificationMessagePage>();
            var viewModel = (NotificationMessagePageViewModel)page.BindingContext;
            Assert.Equal("یادآوری", viewModel.Title);
            Assert.Equal("قند خون ناشتا را اندازه بگیرید", viewModel.Message);
        }
    }
}
