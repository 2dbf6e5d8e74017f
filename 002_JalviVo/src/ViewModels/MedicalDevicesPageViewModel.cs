/*
 * Loads the signed-in user's medical devices from an OData service, splits them into weight,
 * blood-pressure and glucometer lists for the page, and lets the user flip a device between active
 * and inactive by tapping it. Navigating to the page calls UpdateLists, and a failed load sends
 * the user straight back. A tap sets SelectedDevice, whose setter starts OnItemSelected: it clears
 * the selection, asks for confirmation, PATCHes the flipped state, then reloads the lists and runs
 * a sync. Both server calls run through the retry policy registered under the same key and handle
 * a FlurlHttpException alike: no completed call shows a connection alert, 401 logs the user out,
 * and anything else is reported to App Center Crashes and shown. The add command hands the
 * matching list to the add-device page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Flurl;
using Flurl.Http;
using JalviVo.Helpers;
using JalviVo.Models;
using JalviVo.Models.DTO;
using JalviVo.Services.Interfaces;
using JalviVo.Strings;
using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Net = System.Net;
using Polly;
using Polly.Registry;
using FlurlHttpException = Flurl.Http.FlurlHttpException;

namespace JalviVo.ViewModels
{
    public class MedicalDevicesPageViewModel : ViewModelBase
    {
        private readonly ISyncService _syncService;
        /// <summary>
        /// The policy is looked up from this registry on every server call rather than cached at
        /// construction.
        /// </summary>
        private readonly IReadOnlyPolicyRegistry<string> _policyRegistry;
        private List<UserMedicalDeviceShowDto> _bloodPressureDevices;
        private List<UserMedicalDeviceShowDto> _bloodGlucoseDevices;
        private List<UserMedicalDeviceShowDto> _weightMedicalDevices;
        private DelegateCommand<string> _addMedicalDeviceCommand;
        private UserMedicalDeviceShowDto _selectedDevice;

        public MedicalDevicesPageViewModel(INavigationService navigationService,
            IPageDialogService pageDialogService,
            IDeviceService deviceService,
            ISyncService syncService,
            IReadOnlyPolicyRegistry<string> policyRegistry) : base(navigationService, pageDialogService, deviceService)

        {
            _syncService = syncService;
            _policyRegistry = policyRegistry;

        }
        public List<UserMedicalDeviceShowDto> BloodPressureDevices
        {
            get => _bloodPressureDevices;
            set
            {
                // Lists compare by reference, so each list newly built by UpdateLists always
                // counts as a change and replaces the old one, even with identical contents.
                if (Equals(BloodPressureDevices, value))
                {
                    return;
                }

                SetProperty(ref _bloodPressureDevices, value);
                OnPropertyChanged();
            }
        }

        public List<UserMedicalDeviceShowDto> BloodGlucoseDevices
        {
            get => _bloodGlucoseDevices;
            set
            {
                if (Equals(BloodGlucoseDevices, value))
                {
                    return;
                }

                SetProperty(ref _bloodGlucoseDevices, value);
                OnPropertyChanged();
            }
        }

        public List<UserMedicalDeviceShowDto> WeightMedicalDevices
        {
            get => _weightMedicalDevices;
            set
            {
                if (Equals(WeightMedicalDevices, value))
                {
                    return;
                }

                SetProperty(ref _weightMedicalDevices, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Created on first access and reused afterwards, so every binding shares one command
        /// instance.
        /// </summary>
        public DelegateCommand<string> AddMedicalDeviceCommand =>
            _addMedicalDeviceCommand ?? (_addMedicalDeviceCommand = new DelegateCommand<string>(ExecuteAddMedicalDeviceCommandAsync));

        public UserMedicalDeviceShowDto SelectedDevice
        {
            get => _selectedDevice;
            set
            {
                if (Equals(_selectedDevice, value))
                {
                    return;
                }

                SetProperty(ref _selectedDevice, value);

                // Only a non-null selection starts the flow, so the reset to null inside
                // OnItemSelected does not open a second dialog.
                if (value != null)
                {
                    OnItemSelected();
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Started from the property setter as async void, so the setter returns before the dialog
        /// is answered.
        /// </summary>
        async void OnItemSelected()
        {
            var selectedDevice = SelectedDevice;
            // Clearing right away lets the same device be tapped again; otherwise the equality
            // guard in the setter would ignore a repeat selection of the same item.
            SelectedDevice = null;

            // The prompt follows the current state: an active device gets the deactivate question
            // and an inactive one the activate question.
            var msg = selectedDevice.IsActive ?
                "آیا مایل به غیر فعال سازی دستگاه زیر می باشید؟" : "آیا مایل به فعال سازی دستگاه زیر می باشید؟";

            // The dialog returns true only for the accept button; cancel leaves the device
            // unchanged and sends no request.
            if (await _pageDialogService.DisplayAlertAsync(msg, selectedDevice.Mark + "/" + selectedDevice.Model, "تایید", "رد"))
            {
                if (await SendUpdateRequestAsync(selectedDevice))
                {
                    // Lists reload only after a successful PATCH, and the sync runs after the
                    // reload.
                    await UpdateLists();
                    await _syncService.SyncWithServerAsync(SyncConfigurations.MedicalDeviceConfig);
                }
            }
        }

        private async Task<bool> SendUpdateRequestAsync(UserMedicalDeviceShowDto selectedDevice)
        {
            // The request carries the inverted state: a device shown as active is sent with
            // IsActive false. Both ids are converted to strings, and the current user is set as
            // owner and creator.
            var umd = new UserMedicalDevice
            {
                Id = selectedDevice.Id.ToString(),
                MedicalDeviceId = selectedDevice.MedicalDeviceId.ToString(),
                IsActive = !selectedDevice.IsActive,
                UserId = Settings.CurrentUserId,
                CreatedById = Settings.CurrentUserId
            };

            var retryPolicy = _policyRegistry.Get<IAsyncPolicy>(AppConstants.ApiCallPolicyKey);

            try
            {
                // Only a FlurlHttpException that escapes the retry policy is caught here; any
                // other exception propagates to OnItemSelected.
                await retryPolicy.ExecuteAsync(() => UpdateDeviceAsync(umd));
                return true;
            }
            catch (FlurlHttpException flurlEx)
            {
                // Completed is false when no response came back, so a status code is only checked
                // in the branches below.
                if (!flurlEx.Call.Completed)
                {
                    await _pageDialogService.DisplayAlertAsync("خطا در برقراری ارتباط با سرور",
                        "در حال حاضر سرویس در دسترس نمی باشد، لطفا بعدا امتحان کنید.", Resources.Ok);
                }
                else if (flurlEx.Call.HttpStatus == Net.HttpStatusCode.Unauthorized)
                {
                    await ((App)Prism.PrismApplicationBase.Current).LogoutUserAsync();
                }
                else
                {
                    // The response body is read once for the telemetry properties and again as the
                    // alert text below.
                    Crashes.TrackError(flurlEx, new Dictionary<string, string>
                    {
                        {"UserId", Settings.CurrentUserId},
                        {"ResponseBody", await flurlEx.Call.Response.Content.ReadAsStringAsync()},
                        {"RequestBody", flurlEx.Call.RequestBody},
                        {"Time", DateTimeOffset.Now.ToString() }
                    });

                    await _pageDialogService.DisplayAlertAsync(null, await flurlEx.Call.Response.Content.ReadAsStringAsync(), "تایید");
                }

                // Every failure branch ends here, so OnItemSelected skips the reload and the sync.
                return false;
            }
        }

        private static async Task UpdateDeviceAsync(UserMedicalDevice umd)
        {
            // PATCHes the entity addressed by key, for example Id "7" becomes
            // ".../UserMedicalDevice(7)", using the current user's bearer token.
            await $"{AppConstants.OdataServiceUri}/UserMedicalDevice({umd.Id})"
                .WithOAuthBearerToken(Settings.CurrentUserToken)
                .PatchJsonAsync(umd);
        }

        private async void ExecuteAddMedicalDeviceCommandAsync(string deviceType)
        {
            var parameters = new NavigationParameters
            {
                { "DeviceType", deviceType }
            };

            // Each known type also passes its current list. Any other value still navigates,
            // carrying only DeviceType.
            switch (deviceType)
            {
                case "Glucometer":
                    parameters.Add("UserSelectedDevices", BloodGlucoseDevices);
                    break;
                case "BloodPressure":
                    parameters.Add("UserSelectedDevices", BloodPressureDevices);
                    break;
                case "Weight":
                    parameters.Add("UserSelectedDevices", WeightMedicalDevices);
                    break;
            }

            // The final true asks Prism for modal navigation.
            await _navigationService.NavigateAsync(nameof(Views.AddMedicalDevicePage), parameters, true);
        }

        private DelegateCommand _navigateToProductsPageCommand;

        public DelegateCommand NavigateToProductsPageCommand => _navigateToProductsPageCommand ??
                                                                (_navigateToProductsPageCommand =
                                                                    new DelegateCommand(
                                                                        ExecuteNavigateToProductsPageCommand));

        private async void ExecuteNavigateToProductsPageCommand() =>
            await _navigationService.NavigateAsync(nameof(Views.ProductsPage));


        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // The base class handles the parameters first, and the lists are then reloaded on
            // every arrival at the page.
            base.OnNavigatedTo(parameters);

            var isListsUpdated = await UpdateLists();
            if (!isListsUpdated)
            {
                // A failed load leaves the page instead of showing empty lists.
                await _navigationService.GoBackAsync();
            }
        }

        private async Task<bool> UpdateLists()
        {
            // IsBusy is set back to false on both the failure and the success exit.
            IsBusy = true;
            List<UserMedicalDeviceShowDto> medicalDevices;

            var retryPolicy = _policyRegistry.Get<IAsyncPolicy>(AppConstants.ApiCallPolicyKey);

            try
            {
                // Passed as a method group so the policy can call the request again on each retry
                // attempt.
                medicalDevices = await retryPolicy.ExecuteAsync(GetMedicalDevicesAsync);
            }
            catch (FlurlHttpException flurlEx)
            {
                if (!flurlEx.Call.Completed)
                {
                    await _pageDialogService.DisplayAlertAsync("خطا در برقراری ارتباط با سرور",
                        "در حال حاضر سرویس در دسترس نمی باشد، لطفا بعدا امتحان کنید.", Resources.Ok);
                }
                else if (flurlEx.Call.HttpStatus == Net.HttpStatusCode.Unauthorized)
                {
                    await ((App)Prism.PrismApplicationBase.Current).LogoutUserAsync();
                }
                else
                {
                    Crashes.TrackError(flurlEx, new Dictionary<string, string>
                    {
                        {"UserId", Settings.CurrentUserId}
                    });

                    await _pageDialogService.DisplayAlertAsync(null, "خطا در دریافت اطلاعات از سرور", "تایید");
                }

                // medicalDevices is never assigned on this path, so the method must return before
                // the filtering below.
                IsBusy = false;
                return false;
            }

            // OrderByDescending on a bool puts active devices first. Because LINQ ordering is
            // stable, the server's FullName order is kept inside each group: [A inactive, B
            // active, C active] becomes B, C, A. A device with any other type code lands in none
            // of the three lists.
            WeightMedicalDevices = medicalDevices
                .Where(m => m.MedicalDeviceTypeCode == MedicalDeviceTypeCode.Weight)
                .OrderByDescending(m => m.IsActive)
                .ToList();

            BloodPressureDevices = medicalDevices
                .Where(m => m.MedicalDeviceTypeCode == MedicalDeviceTypeCode.BloodPressure)
                .OrderByDescending(m => m.IsActive)
                .ToList();

            BloodGlucoseDevices = medicalDevices
                .Where(m => m.MedicalDeviceTypeCode == MedicalDeviceTypeCode.Glucometer)
                .OrderByDescending(m => m.IsActive)
                .ToList();

            IsBusy = false;
            return true;
        }

        private static async Task<List<UserMedicalDeviceShowDto>> GetMedicalDevicesAsync()
        {
            // The filter puts the user id unquoted into the OData expression, so id 15 becomes
            // "UserId eq 15", which Flurl URL-encodes. The wrapper's Value holds the list.
            return (await $"{AppConstants.OdataServiceUri}/UserMedicalDeviceShowDto?"
                    .SetQueryParam("$filter", "UserId eq " + Settings.CurrentUserId)
                    .SetQueryParam("$orderby", "FullName")
                    .WithOAuthBearerToken(Settings.CurrentUserToken)
                    .GetJsonAsync<OdataResponse<List<UserMedicalDeviceShowDto>>>()
                ).Value;
        }
    }
}
