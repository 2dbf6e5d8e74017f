namespace JalviVo.Tests
{
    using System;
    using System.IO;
    using JalviVo.Helpers;
    using JalviVo.Models;
    using JalviVo.ViewModels;
    using Xunit;

    /// <summary>
    /// Rules of the settings and validation that the account and sync jobs rest on.
    /// </summary>
    [Collection("server")]
    public class ModelLayerTests
    {
        public ModelLayerTests()
        {
            Phone.UseNewDataFolder();
        }

        [Fact]
        public void TokensAreKeptPerUserAndSettingsPersistInTheDataFolder()
        {
            Settings.CurrentUserId = "first";
            Settings.CurrentUserToken = "token-1";
            Settings.CurrentUserId = "second";
            Settings.CurrentUserToken = "token-2";

            // Clearing removes only the current user's token.
            Settings.CurrentUserToken = null;
            Assert.Equal("token-1", Settings.Tokens["first"]);
            Assert.False(Settings.Tokens.ContainsKey("second"));

            // Without a current user the token is kept in memory only.
            Settings.CurrentUserId = null;
            Settings.CurrentUserToken = "token-3";
            Assert.Equal("token-3", Settings.CurrentUserToken);
            Assert.Equal(new[] { "first" }, Settings.Tokens.Keys);
            Settings.CurrentUserToken = null;

            Settings.LoginCredentials = new LoginCredentials { Username = "demo", Password = "demo123", KeepMeLoggedIn = true, UserId = "first" };
            var syncTime = new DateTime(2026, 12, 14, 10, 30, 0);
            Settings.LastSuccessfulSyncTime = syncTime;

            // Read back from the stored file, as after a restart.
            Assert.Equal("demo123", Settings.LoginCredentials.Password);
            Assert.Equal(syncTime, Settings.LastSuccessfulSyncTime);
            Assert.True(File.Exists(Path.Combine(Environment.GetEnvironmentVariable("JALVIVO_DATA_DIR"), "settings.json")));

            Settings.LoginCredentials = null;
            Settings.LastSuccessfulSyncTime = null;
            Assert.Null(Settings.LoginCredentials);
            Assert.False(Settings.LastSuccessfulSyncTimeIsAvailable);
        }

        [Fact]
        public void ValidationFilesMessagesPerPropertyAndClearsThemWhenTheValueIsFixed()
        {
            var viewModel = new LoginByPhoneNumberPageViewModel(null, null, null, null, null);

            viewModel.PhoneNumber = "0912";
            Assert.True(viewModel.HasErrors);
            Assert.Single(viewModel.Errors[nameof(viewModel.PhoneNumber)]);

            // Persian digits are taken as English ones before validation.
            viewModel.PhoneNumber = "۰۹۱۲۳۴۵۶۷۸۹";
            Assert.Equal("09123456789", viewModel.PhoneNumber);
            Assert.False(viewModel.HasErrors);
        }
    }
}
