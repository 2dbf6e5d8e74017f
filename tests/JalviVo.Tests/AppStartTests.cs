namespace JalviVo.Tests
{
    using JalviVo.ViewModels;
    using JalviVo.Views;
    using Xamarin.Forms;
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

            Assert.Same(page, Application.Current.MainPage);
            Assert.IsType<LoginByPhoneNumberPageViewModel>(page.BindingContext);
        }
    }
}
