/*
 * Runs a sync pass whose kind is chosen by the caller through the "syncConfig" parameter. Before
 * syncing, it reports the device to the server: install id, whether this is the startup sync, app
 * version and OS. Failures of that report are tracked but never stop the sync. Afterwards the
 * config decides what happens: shutdown sync logs out, startup sync goes home on success or offers
 * retry or logout, and any other config throws.
 */
using Flurl.Http;
using JalviVo.Helpers;
using JalviVo.Models;
using JalviVo.Services;
using JalviVo.Services.Interfaces;
using JalviVo.Strings;
using JalviVo.Views;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using Prism.Logging;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Threading.Tasks;

namespace JalviVo.ViewModels
{
    public class SyncPageViewModel : ViewModelBase
    {
        private readonly ISyncService _syncService;
        private readonly ILogger _logger;

        public SyncPageViewModel(INavigationService navigationService,
                                 IPageDialogService pageDialogService,
                                 IDeviceService deviceService,
                                 ISyncService syncService,
                                 ILogger logger)
            : base(navigationService, pageDialogService, deviceService)
        {
            _syncService = syncService;
            _logger = logger;
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Without the key, an ArgumentNullException is thrown, and its single string argument
            // becomes the exception's parameter name.
            if (parameters.ContainsKey("syncConfig"))
            {
                var syncConfig = (SyncService.SyncConfig)parameters["syncConfig"];

                try
                {
                    // Catching every exception here keeps a failed device registration from
                    // blocking the sync that follows.
                    await $"{AppConstants.SetDeviceAssignmentUri}"
                        .WithOAuthBearerToken(Settings.CurrentUserToken)
                        .PostJsonAsync(new
                        {
                            DeviceId = (await AppCenter.GetInstallIdAsync()),
                            SyncConfiguration = syncConfig == SyncConfigurations.StartupSyncConfig,
                            AppVersionNumber = Xamarin.Essentials.AppInfo.VersionString,
                            OperatingSystem = _deviceService.RuntimePlatform == Prism.AppModel.RuntimePlatform.Android ?
                            OperatingSystemType.Android : OperatingSystemType.iOS
                        });
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex, new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"UserId", Settings.CurrentUserId}
                    });
                }

                await StartSyncAsync(syncConfig);
            }
            else
            {
                throw new ArgumentNullException("Sync Config Not Specified.");
            }
        }

        private async Task StartSyncAsync(SyncService.SyncConfig config)
        {
            bool syncSuccessful = false;

            // Cleared before syncing so the check after a failed startup sync reflects only a
            // logout that happened during this run.
            App.UserLoggedOut = false;

            syncSuccessful = await _syncService.SyncWithServerAsync(config);

            // The config is matched by equality against the two known SyncConfigurations values,
            // and the sync has already run before this check.
            if (config == SyncConfigurations.ShutDownSyncConfig)
            {
                // Let the user logout anyway.
                await ((App)App.Current).LogoutUserAsync();
            }
            else if (config == SyncConfigurations.StartupSyncConfig)
            {
                // On success the app navigates to an absolute MainPage/NavigationPage/HomePage
                // route, resetting the stack. NavigateFromLoginPage=True is passed to the home
                // page.
                if (syncSuccessful)
                {
                    await _navigationService.NavigateAsync($"/{nameof(MainPage)}/NavigationPage/{nameof(HomePage)}?NavigateFromLoginPage=True");
                }
                else if (!App.UserLoggedOut)
                {
                    // Retry calls StartSyncAsync again with the same config, so each retry resets
                    // the flag, syncs again and offers this sheet again on failure. The destroy
                    // button ends the session instead.
                    await _pageDialogService.DisplayActionSheetAsync(Resources.SyncFailed,
                        ActionSheetButton.CreateButton(Resources.Retry,
                                                       async (syncConfig) =>
                                                       await StartSyncAsync(syncConfig),
                                                       config),
                        ActionSheetButton.CreateDestroyButton(Resources.Logout,
                                                              async () =>
                                                              await ((App)App.Current).LogoutUserAsync())
                    );
                }
            }
            else
            {
                throw new Exception($"No Action for this config: {config}");
            }
        }
    }
}
