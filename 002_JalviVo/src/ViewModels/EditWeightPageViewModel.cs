/*
 * Records a body weight in the local Realm, optionally linked to one of the user's scales.
 * OnNavigatedTo rebuilds the scale list on every arrival and, on a fresh navigation with
 * "WeightId", loads that weight into the fields. The add-device command opens AddMedicalDevicePage
 * modally and passes it the scales already listed; coming back refreshes the list. Saving either
 * adds a new Weight or edits the loaded one inside a write transaction, and an edit clears ISV.
 * Errors are sent to App Center and shown in an alert, and the page stays open.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using JalviVo.Helpers;
using JalviVo.Models;
using JalviVo.Models.DTO;
using JalviVo.Strings;
using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Realms;
using Xamarin.Essentials;

namespace JalviVo.ViewModels
{
    /// <summary>
    /// Adds a weight, or edits the one whose Id arrives as "WeightId": date and time, value in
    /// kilograms, comment and the scale it was measured on.
    /// </summary>
    public class EditWeightPageViewModel : ValidationBase
    {
        /// <summary>
        /// One Realm instance, opened at construction, serves every read and write here; _weight
        /// and the device lookups are live objects of it.
        /// </summary>
        private readonly Realm _realm = Realm.GetInstance(App.RealmConfiguration);
        /// <summary>
        /// Set only when an existing weight is loaded; save edits it in place instead of adding a
        /// new one.
        /// </summary>
        private Weight _weight;
        private UserMedicalDeviceViewModel _selectedDevice;
        private List<UserMedicalDeviceViewModel> _weightDevices;
        /// <summary>
        /// A new weight defaults to the current local date and time.
        /// </summary>
        private DateTime _measurementDate = DateTime.Now.Date;
        /// <summary>
        /// Captured when the view model is built: opened at 09:15:30, the date is that day at
        /// midnight and the time is 09:15:30, seconds included.
        /// </summary>
        private TimeSpan _measurementTime = DateTime.Now.TimeOfDay;
        private decimal? _weightValue;
        private string _comment;

        public EditWeightPageViewModel(
            INavigationService navigationService,
            IPageDialogService pageDialogService,
            IDeviceService deviceService) :
            base(navigationService, pageDialogService, deviceService)
        {
            SaveWeightCommand = new DelegateCommand(SaveWeightAsync);
            CancelCommand = new DelegateCommand(NavigateBackAsync);
            NavigateToAddMedicalDevicesCommand = new DelegateCommand(ExecuteNavigateToAddMedicalDevicesCommand);
            ClearSelectedItemCommand = new DelegateCommand(ExecuteClearSelectedItemCommand);
        }

        public UserMedicalDeviceViewModel SelectedDevice
        {
            get => _selectedDevice;
            set => SetProperty(ref _selectedDevice, value);
        }

        public List<UserMedicalDeviceViewModel> WeightDevices
        {
            get => _weightDevices;
            set => SetProperty(ref _weightDevices, value);
        }

        public DateTime MeasurementDate
        {
            get => _measurementDate;
            set => SetProperty(ref _measurementDate, value);
        }

        public TimeSpan MeasurementTime
        {
            get => _measurementTime;
            set => SetProperty(ref _measurementTime, value);
        }

        [Required(ErrorMessage = "مقدار وزن نمیتواند خالی باشد")]
        public decimal? Weight
        {
            get => _weightValue;
            set
            {
                // Setting the same value again returns early, so it neither validates nor raises a
                // change; two nulls count as equal.
                if (Equals(_weightValue, value))
                {
                    return;
                }

                // The new value is validated before it is stored, so HasErrors reflects it when
                // save runs.
                ValidateProperty(value);
                SetProperty(ref _weightValue, value);
            }
        }

        public string Comment
        {
            get => _comment;
            set => SetProperty(ref _comment, value);
        }

        public DelegateCommand SaveWeightCommand { get; }
        public DelegateCommand CancelCommand { get; }
        public DelegateCommand NavigateToAddMedicalDevicesCommand { get; }
        public DelegateCommand ClearSelectedItemCommand { get; }

        private void ExecuteClearSelectedItemCommand()
        {
            SelectedDevice = null;
        }

        private async void ExecuteNavigateToAddMedicalDevicesCommand()
        {
            // Adding a device is an online call, so it needs full Internet access.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await _pageDialogService.DisplayAlertAsync(
                    "شما به اینترنت دسترسی ندارید", "برای ثبت دستگاه جدید شما باید به اینترنت متصل باشید ، لطفا اتصال خود را به اینترنت برقرار نمایید", "تایید");

                return;
            }

            var parameters = new NavigationParameters();
            // "DeviceType" carries the enum name, for example "Weight". "UserSelectedDevices"
            // carries the MedicalDeviceIds of the listed scales, each parsed into a Guid.
            parameters.Add("DeviceType", MedicalDeviceTypeCode.Weight.ToString());
            parameters.Add("UserSelectedDevices", WeightDevices
                .Select(d => new UserMedicalDeviceShowDto
                {
                    MedicalDeviceId = new Guid(d.MedicalDeviceId)
                })
                .ToList());

            // The third argument opens AddMedicalDevicePage modally; closing it returns here
            // through OnNavigatedTo.
            await _navigationService.NavigateAsync("AddMedicalDevicePage", parameters, true);
        }

        /// <summary>
        /// Lists only scales that are active and not deleted, whose device record is also not
        /// deleted. A new list replaces the old one so the picker is rebound.
        /// </summary>
        private void LoadWeightDevices()
        {
            // The linked device and its type are checked in memory, after the Realm query.
            var devices = _realm.All<UserMedicalDevice>()
                .Where(u => u.IsActive && !u.IsDeleted)
                .ToList()
                .Where(u => u.MedicalDevice.MedicalDeviceType.MedicalDeviceTypeCode == (int)MedicalDeviceTypeCode.Weight &&
                            !u.MedicalDevice.IsDeleted)
                .ToList();

            WeightDevices = devices.Select(ToDeviceViewModel).ToList();
        }

        /// <summary>
        /// The title joins mark and model with " - ": mark "A" and model "B" give "A - B". The view
        /// model keeps both the device's own Id and its MedicalDeviceId.
        /// </summary>
        private static UserMedicalDeviceViewModel ToDeviceViewModel(UserMedicalDevice device)
        {
            return new UserMedicalDeviceViewModel
            {
                MedicalDeviceId = device.MedicalDeviceId,
                DeviceTitle = device.MedicalDevice.Mark + " - " + device.MedicalDevice.Model,
                DeviceImage = device.MedicalDevice.Image,
                UserMedicalDeviceId = device.Id
            };
        }

        /// <summary>
        /// Returns the stored device looked up by Id, so the Realm link points at a managed object.
        /// With no selection it returns null, which clears the link.
        /// </summary>
        private UserMedicalDevice FindSelectedDevice()
        {
            return SelectedDevice == null ? null : _realm.Find<UserMedicalDevice>(SelectedDevice.UserMedicalDeviceId);
        }

        private async void NavigateBackAsync()
        {
            await _navigationService.GoBackAsync();
        }

        private async void SaveWeightAsync()
        {
            IsBusy = true;

            if (HasErrors)
            {
                var errors = GetAllErrors();

                await _pageDialogService.DisplayAlertAsync(null, errors.ConcatAllInOne(), Resources.Ok);

                IsBusy = false;
                return;
            }

            try
            {
                if (_weight == null)
                {
                    // The date at midnight plus the picked time gives one local moment, for
                    // example that day at 09:15. It is stored as MeasuermentDate, which
                    // OnNavigatedTo later reads back through LocalDateTime.
                    var weight = new Weight
                    {
                        UserId = Settings.CurrentUserId,
                        MeasuermentDate = MeasurementDate.Add(MeasurementTime),
                        Value = (double)Weight.Value,
                        Comments = Comment,
                        UserMedicalDeviceId = SelectedDevice?.UserMedicalDeviceId
                    };

                    _realm.Write(() =>
                    {
                        // The user and device links are resolved inside the write so they point at
                        // stored objects. The user is matched by Id and is null if no such user is
                        // stored.
                        weight.User = _realm.All<User>().FirstOrDefault(u => u.Id == weight.UserId);
                        weight.UserMedicalDevice = FindSelectedDevice();
                        _realm.Add(weight);
                    });
                }
                else
                {
                    _realm.Write(() =>
                    {
                        // _weight is a live Realm object, so every field change has to happen
                        // inside Write.
                        _weight.MeasuermentDate = MeasurementDate.Add(MeasurementTime);
                        _weight.Value = (double)Weight.Value;
                        _weight.Comments = Comment;
                        _weight.UserMedicalDeviceId = SelectedDevice?.UserMedicalDeviceId;
                        _weight.UserMedicalDevice = FindSelectedDevice();
                        // An edit has to reach the server again.
                        _weight.ISV = false;
                    });
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e, new Dictionary<string, string> { { "UserId", Settings.CurrentUserId } });
                await _pageDialogService.DisplayAlertAsync(null, Resources.SaveWasNotSuccessful, Resources.Ok);
                // The page stays open so the user can retry.
                return;
            }
            finally
            {
                // Runs on both paths, so IsBusy is cleared before the alert or the navigation
                // back.
                IsBusy = false;
            }

            await _navigationService.GoBackAsync();
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Reloaded on every arrival, so a scale added on AddMedicalDevicePage shows on return.
            LoadWeightDevices();

            // Only a fresh navigation loads the weight. A return from AddMedicalDevicePage keeps
            // _weight and the fields the user has already changed.
            if (parameters.GetNavigationMode() == NavigationMode.New &&
                parameters.TryGetValue<string>("WeightId", out var weightId))
            {
                _weight = _realm.Find<Weight>(weightId);

                if (_weight == null)
                {
                    // An unknown id throws out of navigation instead of falling back to adding a
                    // new weight.
                    throw new ArgumentOutOfRangeException("Weight with the given id was not found. \n ID = " + weightId);
                }

                // LocalDateTime turns the stored moment into local time before it is split into
                // the date and the time of day for the two pickers.
                MeasurementDate = _weight.MeasuermentDate.LocalDateTime.Date;
                MeasurementTime = _weight.MeasuermentDate.LocalDateTime.TimeOfDay;
                // The stored double is converted to decimal, and the setter validates it.
                Weight = (decimal)_weight.Value;
                Comment = _weight.Comments;

                // A scale that is now inactive is added back so the stored choice can be shown.
                if (_weight.UserMedicalDevice != null &&
                    WeightDevices.All(d => d.UserMedicalDeviceId != _weight.UserMedicalDeviceId))
                {
                    WeightDevices.Add(ToDeviceViewModel(_weight.UserMedicalDevice));
                }

                // Resolves to null when the weight has no scale, which leaves the picker empty.
                SelectedDevice = WeightDevices.FirstOrDefault(d => d.UserMedicalDeviceId == _weight.UserMedicalDeviceId);
                return;
            }

            // A new weight, or a return from AddMedicalDevicePage: a single scale is selected for
            // the user.
            if (_weight == null && SelectedDevice == null && WeightDevices.Count == 1)
            {
                // Happens only when exactly one scale is listed; with none or several, the user
                // picks.
                SelectedDevice = WeightDevices.First();
            }
        }
    }
}
