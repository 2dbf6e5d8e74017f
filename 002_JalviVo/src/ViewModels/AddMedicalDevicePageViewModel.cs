using JalviVo.Helpers;
using JalviVo.Models;
using JalviVo.Models.DTO;
using JalviVo.Services.Interfaces;
using JalviVo.Strings;
using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using Prism.Logging;
using Prism.Navigation;
using Prism.Services;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Flurl;
using Flurl.Http;
using MvvmHelpers;
using Polly;
using Polly.Registry;
using Xamarin.Forms;

namespace JalviVo.ViewModels
{
    /// <summary>
    /// View model for picking a device of one type to add to the current user; devices the user
    /// already has are left out of the list.
    /// </summary>
    public class AddMedicalDevicePageViewModel : ViewModelBase
    {
        private readonly ISyncService _syncService;
        private readonly IReadOnlyPolicyRegistry<string> _policyRegistry;
        private readonly ILogger _logger;
        private List<MedicalDeviceSelectDto> _medicalDevices = new List<MedicalDeviceSelectDto>();
        private ObservableRangeCollection<MedicalDeviceSelectDto> _filteredMedicalDevices;
        private MedicalDeviceSelectDto _selectedMedicalDevice;
        private DelegateCommand<string> _filterListViewCommand;
        private DelegateCommand _addMedicalDeviceCommand;
        private DelegateCommand _cancelCommand;

        public AddMedicalDevicePageViewModel(
            INavigationService navigationService, IPageDialogService pageDialogService,
            IDeviceService deviceService, ISyncService syncService, IReadOnlyPolicyRegistry<string> policyRegistry,
            ILogger logger) : base(
            navigationService, pageDialogService, deviceService)
        {
            _syncService = syncService;
            _policyRegistry = policyRegistry;
            _logger = logger;
        }

        public List<MedicalDeviceSelectDto> MedicalDevices
        {
            get { return _medicalDevices; }

            set
            {
                if (Equals(MedicalDevices, value)) return;
                SetProperty(ref _medicalDevices, value);
            }
        }

        public ObservableRangeCollection<MedicalDeviceSelectDto> FilteredMedicalDevices =>
            _filteredMedicalDevices ?? (_filteredMedicalDevices = new ObservableRangeCollection<MedicalDeviceSelectDto>());

        public MedicalDeviceSelectDto SelectedMedicalDevice
        {
            get => _selectedMedicalDevice;

            set
            {
                if (Equals(_selectedMedicalDevice, value)) return;
                SetProperty(ref _selectedMedicalDevice, value);
                OnPropertyChanged(nameof(DeviceImage));
            }
        }

        /// <summary>
        /// Built from the selected device Id, e.g. Id 7 gives the picture URI with
        /// "?MedicalDeviceId=7"; null when nothing is selected.
        /// </summary>
        public ImageSource DeviceImage
        {
            get
            {
                if (SelectedMedicalDevice != null)
                    return (ImageSource) $"{AppConstants.MedicalDevicePictureUri}?MedicalDeviceId={SelectedMedicalDevice.Id}";

                return null;
            }
        }

        public DelegateCommand<string> FilterListViewCommand => _filterListViewCommand ?? (_filterListViewCommand =
            new DelegateCommand<string>(ExecuteFilterListViewCommand));

        /// <summary>
        /// Matching is a case-insensitive substring test on MarkModel; blank or whitespace text
        /// restores the full list. A null MarkModel throws here.
        /// </summary>
        private void ExecuteFilterListViewCommand(string searchText)
        {
            if (!string.IsNullOrWhiteSpace(searchText))
                FilteredMedicalDevices.ReplaceRange(MedicalDevices
                    .Where(m => m.MarkModel.ToLower().Contains(searchText.ToLower())).ToList());
            else
                FilteredMedicalDevices.ReplaceRange(MedicalDevices.ToList());
        }

        /// <summary>
        /// ObservesProperty re-evaluates CanExecute when IsBusy or the selection changes, so the
        /// button stays disabled during a post and until a device is chosen.
        /// </summary>
        public DelegateCommand AddMedicalDeviceCommand => _addMedicalDeviceCommand ??
            (_addMedicalDeviceCommand = new DelegateCommand(ExecuteAddMedicalDeviceCommand, CanExecuteAddMedicalDeviceCommand)
            .ObservesProperty(() => IsBusy)
            .ObservesProperty(() => SelectedMedicalDevice));

        private bool CanExecuteAddMedicalDeviceCommand()
        {
            return IsNotBusy && SelectedMedicalDevice != null;
        }

        /// <summary>
        /// The command can only run with a selection, so SelectedMedicalDevice.Id is read without a
        /// null check.
        /// </summary>
        private async void ExecuteAddMedicalDeviceCommand()
        {
            IsBusy = true;

            var umd = new UserMedicalDevice
            {
                MedicalDeviceId = SelectedMedicalDevice.Id.ToString(),
                IsActive = true,
                UserId = Settings.CurrentUserId,
                CreatedById = Settings.CurrentUserId
            };

            // The registry policy wraps the whole post, so retries resend the same body and a
            // FlurlHttpException is only seen after it gives up.
            var defaultRetryPolicy = _policyRegistry.Get<IAsyncPolicy>(AppConstants.ApiCallPolicyKey);

            try
            {
                await defaultRetryPolicy.ExecuteAsync(() => PostMedicalDeviceAsync(umd));
            }
            catch (FlurlHttpException ex)
            {
                // Not completed means no response arrived; Unauthorized logs the user out; any
                // other status is reported with both bodies and the server's text is shown.
                if (!ex.Call.Completed) await _pageDialogService.DisplayAlertAsync("خطا در برقراری ارتباط با سرور",
                    "در حال حاضر سرویس در دسترس نمی باشد، لطفا بعدا امتحان کنید.", Resources.Ok);
                else if (ex.Call.HttpStatus == HttpStatusCode.Unauthorized)
                    await ((App)Prism.PrismApplicationBase.Current).LogoutUserAsync();
                else
                {
                    Crashes.TrackError(ex, new Dictionary<string, string>
                    {
                        {"UserId", Settings.CurrentUserId},
                        {"RequestBody", ex.Call.RequestBody},
                        {"ResponseBody", await ex.Call.Response.Content.ReadAsStringAsync()}
                    });
                    await _pageDialogService.DisplayAlertAsync(
                        null, await ex.Call.Response.Content.ReadAsStringAsync(), "تایید");
                }

                // On failure the page stays open and busy is cleared so the user can try again.
                IsBusy = false;
                return;
            }

            // The local copy is synced before going back so the previous page sees the new device.
            await _syncService.SyncWithServerAsync(SyncConfigurations.MedicalDeviceConfig);
            await _navigationService.GoBackAsync();

            IsBusy = false;
        }

        /// <summary>
        /// Throws before sending when there is no token, so the request never goes out
        /// unauthenticated.
        /// </summary>
        private static async Task PostMedicalDeviceAsync(UserMedicalDevice umd)
        {
            if (Settings.CurrentUserToken == null)
                throw new System.NullReferenceException("Settings.CurrentUserToken is null");

            await $"{AppConstants.OdataServiceUri}/UserMedicalDevice"
                .WithOAuthBearerToken(Settings.CurrentUserToken).PostJsonAsync(umd);
        }

        public DelegateCommand CancelCommand =>
            _cancelCommand ?? (_cancelCommand = new DelegateCommand(ExecuteCancelCommand).ObservesCanExecute(
                () => IsNotBusy));

        private async void ExecuteCancelCommand()
        {
            await _navigationService.GoBackAsync();
        }

        /// <summary>
        /// Expects "DeviceType" and "UserSelectedDevices" parameters; without "DeviceType" the page
        /// stays empty and no request is made.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            IsBusy = true;

            if (!parameters.ContainsKey("DeviceType"))
            {
                IsBusy = false;
                return;
            }

            var canGetDeviceType = parameters.TryGetValue("DeviceType", out string deviceTypeName);
            var canGetUserSelectedDevices = parameters.TryGetValue("UserSelectedDevices", out List<UserMedicalDeviceShowDto> userSelectedDevices);

            // A missing parameter is reported but loading still goes on: a null device list keeps
            // every device, and an unparsed type name falls back to the enum's default value.
            if (!canGetDeviceType || !canGetUserSelectedDevices)
            {
                Crashes.TrackError(new System.NullReferenceException("Add Medical Device Page NavigationParameters is invalid."), new Dictionary<string, string>
                {
                    {"UserId", Settings.CurrentUserId},
                    {"canGetDeviceType", canGetDeviceType.ToString()},
                    {"canGetUserSelectedDevices", canGetUserSelectedDevices.ToString()},
                    {"NavigationUriPath", _navigationService.GetNavigationUriPath()}
                });
            }

            // The parse result is ignored, so an unknown or null name queries the default device
            // type.
            System.Enum.TryParse(deviceTypeName, out MedicalDeviceTypeCode deviceType);

            var defaultRetryPolicy = _policyRegistry.Get<IAsyncPolicy>(AppConstants.ApiCallPolicyKey);

            List<MedicalDeviceSelectDto> medicalDevices;

            try
            {
                medicalDevices = await defaultRetryPolicy.ExecuteAsync(() => GetMedicalDevicesAsync(deviceType));
            }
            catch (FlurlHttpException ex)
            {
                if (!ex.Call.Completed) await _pageDialogService.DisplayAlertAsync("خطا در برقراری ارتباط با سرور",
                    "در حال حاضر سرویس در دسترس نمی باشد، لطفا بعدا امتحان کنید.", Resources.Ok);
                else if (ex.Call.HttpStatus == HttpStatusCode.Unauthorized)
                    await ((App)Prism.PrismApplicationBase.Current).LogoutUserAsync();
                else
                {
                    Crashes.TrackError(ex, new Dictionary<string, string>
                    {
                        {"UserId", Settings.CurrentUserId}
                    });
                    await _pageDialogService.DisplayAlertAsync(null, "خطا در دریافت اطلاعات از سرور", "تایید");
                    await _navigationService.GoBackAsync();
                }

                IsBusy = false;
                return;
            }

            // Keeps only devices whose Id matches none of the user's existing devices, so one
            // device is never registered twice.
            var devicesLeft = new List<MedicalDeviceSelectDto>();

            if (medicalDevices != null)
            {
                foreach (var device in medicalDevices)
                {
                    if (userSelectedDevices == null || userSelectedDevices.All(d => d.MedicalDeviceId != device.Id))
                        devicesLeft.Add(device);
                }

                MedicalDevices = devicesLeft;
                // Filtering starts from the full list, so the view shows every remaining device
                // before any search text is typed.
                FilteredMedicalDevices.AddRange(MedicalDevices);
            }
            else
            {
                _logger.Log("medicalDevices is null in AddMedicalDevicePage OnNavigatedTo Method");
            }

            IsBusy = false;
        }

        private static async Task<List<MedicalDeviceSelectDto>> GetMedicalDevicesAsync(MedicalDeviceTypeCode deviceType)
        {
            // Filters by device type and orders by MarkModel; with a type of X the filter reads
            // MedicalDeviceTypeCode eq Ralronex.Domain.Enums.MedicalDeviceTypeCode'X'.
            var medicalDevices = (await $"{AppConstants.OdataServiceUri}/MedicalDeviceSelectDto"
                    .SetQueryParam("$filter", $"MedicalDeviceTypeCode eq Ralronex.Domain.Enums.MedicalDeviceTypeCode'{deviceType}'")
                    .SetQueryParam("$orderby", nameof(MedicalDeviceSelectDto.MarkModel))
                    .WithOAuthBearerToken(Settings.CurrentUserToken)
                    .GetJsonAsync<OdataResponse<List<MedicalDeviceSelectDto>>>()).Value;

            return medicalDevices;
        }
    }
}
