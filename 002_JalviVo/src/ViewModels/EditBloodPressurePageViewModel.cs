/*
 * Backs a page that creates or edits one blood-pressure reading stored in a local Realm database.
 * OnNavigatedTo loads the user's active blood-pressure devices on every arrival; only on a new
 * navigation does it load the test-situation lookup and, when a "BloodPressureId" parameter is
 * given, copy that stored record into the bindable properties and keep it in _bloodPressure.
 * Property setters run ValidationBase checks, and SaveBloodPressureAsync shows every collected
 * error instead of saving while HasErrors is true. Saving adds a new record when _bloodPressure is
 * null and changes the stored one otherwise, then navigates back; a failed save stays on the page.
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
using Prism.Logging;
using Prism.Navigation;
using Prism.Services;
using Realms;
using Xamarin.Essentials;

namespace JalviVo.ViewModels
{
    public class EditBloodPressurePageViewModel : ValidationBase
    {
        /// <summary>
        /// Opened once per view model from App.RealmConfiguration; _bloodPressure is an object of
        /// this instance, so the edit path must change it inside this instance's Write.
        /// </summary>
        private readonly Realm _realm = Realm.GetInstance(App.RealmConfiguration);
        /// <summary>
        /// Stays null in create mode; a non-null value is what switches SaveBloodPressureAsync from
        /// adding to updating.
        /// </summary>
        private BloodPressure _bloodPressure;
        private readonly ILogger _logger;
        private UserMedicalDeviceViewModel _selectedDevice;
        private List<UserMedicalDeviceViewModel> _bloodPressureDevices;
        /// <summary>
        /// Date and time are edited separately and joined at save with TestDate.Add(TestTime), e.g.
        /// a date at midnight plus 14:30 gives that day at 14:30.
        /// </summary>
        private TimeSpan _testTime = DateTime.Now.TimeOfDay;
        private DateTime _testDate = DateTime.Now.Date;
        private int? _heartRate;
        private int? _sbValue;
        private int? _dbValue;
        private TestSituation _selectedTestSituation;
        private List<TestSituation> _testSituations;
        private string _comments;

        public EditBloodPressurePageViewModel(
            INavigationService navigationService,
            IPageDialogService pageDialogService,
            IDeviceService deviceService,
            ILogger logger) :
            base(navigationService, pageDialogService, deviceService)
        {
            _logger = logger;
            // All four handlers are async void or plain void, so exceptions inside them do not
            // reach the command's caller.
            SaveBloodPressureCommand = new DelegateCommand(SaveBloodPressureAsync);
            CancelCommand = new DelegateCommand(NavigateBackAsync);
            NavigateToAddMedicalDevicesCommand = new DelegateCommand(ExecuteNavigateToAddMedicalDevicesCommand);
            ClearSelectedItemCommand = new DelegateCommand(ExecuteClearSelectedItemCommand);
        }

        public UserMedicalDeviceViewModel SelectedDevice
        {
            get => _selectedDevice;
            set
            {
                if (Equals(_selectedDevice, value)) return;

                SetProperty(ref _selectedDevice, value);
                OnPropertyChanged(nameof(SelectedDevice));
            }
        }

        public List<UserMedicalDeviceViewModel> BloodPressureDevices
        {
            get => _bloodPressureDevices;
            set
            {
                // For a List, Equals compares references, so only assigning a different list
                // object gets past this check and notifies the binding.
                if (Equals(BloodPressureDevices, value)) return;

                SetProperty(ref _bloodPressureDevices, value);
                OnPropertyChanged(nameof(BloodPressureDevices));
            }
        }

        public TimeSpan TestTime
        {
            get => _testTime;
            set
            {
                if (Equals(_testTime, value))
                {
                    return;
                }

                ValidateProperty(value);
                SetProperty(ref _testTime, value);
                OnPropertyChanged();
            }
        }

        public DateTime TestDate
        {
            get => _testDate;
            set
            {
                if (Equals(_testDate, value))
                {
                    return;
                }

                ValidateProperty(value);
                SetProperty(ref _testDate, value);
                OnPropertyChanged();
            }
        }

        public int? HeartRate
        {
            get => _heartRate;
            set
            {
                if (Equals(HeartRate, value))
                {
                    return;
                }

                ValidateProperty(value);
                SetProperty(ref _heartRate, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A null value becomes a validation error when the setter runs; the save path reads
        /// SbValue.Value and relies on HasErrors to keep nulls out.
        /// </summary>
        [Required(ErrorMessage = "مقدار فشار خون بالا نمیتواند خالی باشد")]
        public int? SbValue
        {
            get => _sbValue;
            set
            {
                if (Equals(SbValue, value))
                {
                    return;
                }

                ValidateProperty(value);
                SetProperty(ref _sbValue, value);
                OnPropertyChanged();
            }
        }

        [Required(ErrorMessage = "مقدار فشار خون پایین نمیتواند خالی باشد")]
        public int? DbValue
        {
            get => _dbValue;
            set
            {
                if (Equals(DbValue, value))
                {
                    return;
                }

                ValidateProperty(value);
                SetProperty(ref _dbValue, value);
                OnPropertyChanged();
            }
        }

        [Required(ErrorMessage = "حالت تست را انتخاب کنید")]
        public TestSituation SelectedTestSituation
        {
            get => _selectedTestSituation;
            set
            {
                if (Equals(_selectedTestSituation, value))
                {
                    return;
                }

                ValidateProperty(value);
                SetProperty(ref _selectedTestSituation, value);
                OnPropertyChanged();
            }
        }

        public List<TestSituation> TestSituations
        {
            get => _testSituations;
            set
            {
                if (Equals(TestSituations, value))
                {
                    return;
                }

                SetProperty(ref _testSituations, value);
                OnPropertyChanged();
            }
        }

        public string Comments
        {
            get => _comments;
            set
            {
                // Ordinal comparison; two nulls count as equal, so setting null on an empty field
                // does nothing.
                if (string.Equals(_comments, value, StringComparison.Ordinal))
                {
                    return;
                }

                ValidateProperty(value);
                SetProperty(ref _comments, value);
                OnPropertyChanged();
            }
        }

        public DelegateCommand NavigateToAddMedicalDevicesCommand { get; }
        public DelegateCommand SaveBloodPressureCommand { get; }
        public DelegateCommand CancelCommand { get; }
        public DelegateCommand ClearSelectedItemCommand { get; }

        /// <summary>
        /// With no device selected, a new reading gets no UserMedicalDeviceId and an edited one has
        /// it set to null.
        /// </summary>
        private void ExecuteClearSelectedItemCommand()
        {
            SelectedDevice = null;
        }

        private async void ExecuteNavigateToAddMedicalDevicesCommand()
        {
            // Registering a device needs the network, so without internet access the user only
            // sees an alert and nothing navigates.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await _pageDialogService.DisplayAlertAsync(
                    "شما به اینترنت دسترسی ندارید", "برای ثبت دستگاه جدید شما باید به اینترنت متصل باشید ، لطفا اتصال خود را به اینترنت برقرار نمایید", "تایید");

                return;
            }

            var parameters = new NavigationParameters();
            // The device type is sent as the enum member name, and the devices already owned are
            // sent as ids; new Guid throws if a MedicalDeviceId is not a GUID string.
            parameters.Add("DeviceType", MedicalDeviceTypeCode.BloodPressure.ToString());
            parameters.Add("UserSelectedDevices", BloodPressureDevices
                .Select(d => new UserMedicalDeviceShowDto
                {
                    MedicalDeviceId = new Guid(d.MedicalDeviceId)
                })
                .ToList());

            // Opened modally; when it closes, OnNavigatedTo runs again in Back mode and reloads
            // the device list.
            await _navigationService.NavigateAsync("AddMedicalDevicePage", parameters, true);
        }

        private void LoadBloodPressureDevices()
        {
            // The first filter runs as a Realm query; ToList materializes the results so the
            // second filter, which follows the MedicalDevice and MedicalDeviceType links, runs in
            // memory as plain property access.
            var devices = _realm.All<UserMedicalDevice>()
                .Where(u => u.IsActive && !u.IsDeleted)
                .ToList()
                .Where(b => b.MedicalDevice.MedicalDeviceType.MedicalDeviceTypeCode == (int) MedicalDeviceTypeCode.BloodPressure &&
                            !(b.MedicalDevice.IsDeleted))
                .ToList();

            // Each device is shown with the title "Mark - Model" and keeps both the catalog device
            // id and the user's own device id.
            BloodPressureDevices = devices.Select(bpd => new UserMedicalDeviceViewModel
            {
                MedicalDeviceId = bpd.MedicalDeviceId,
                DeviceTitle = bpd.MedicalDevice.Mark + " - " + bpd.MedicalDevice.Model,
                DeviceImage = bpd.MedicalDevice.Image,
                UserMedicalDeviceId = bpd.Id
            }).ToList();
        }

        private async void NavigateBackAsync()
        {
            await _navigationService.GoBackAsync();
        }

        private async void SaveBloodPressureAsync()
        {
            // IsBusy is cleared on every exit: explicitly on the validation path, and by finally
            // on the success and failure paths.
            IsBusy = true;

            if (HasErrors)
            {
                // All current validation errors are joined into one message, so the user sees
                // every problem at once.
                var errors = GetAllErrors();

                await _pageDialogService.DisplayAlertAsync(
                    null,
                    errors.ConcatAllInOne(),
                    Resources.Ok);

                IsBusy = false;
                return;
            }

            try
            {
                if (_bloodPressure == null)
                {
                    var bloodPressure = new BloodPressure
                    {
                        UserId = Settings.CurrentUserId,
                        Comments = Comments,
                        HeartRate = HeartRate,
                        TestSituationId = SelectedTestSituation.Id,
                        DbValue = DbValue.Value,
                        SbValue = SbValue.Value,
                        TestDate = TestDate.Add(TestTime)
                    };

                    if (SelectedDevice != null)
                    {
                        bloodPressure.UserMedicalDeviceId = SelectedDevice.UserMedicalDeviceId;
                    }

                    // The write lambda receives its own realm argument, so the TestSituation and
                    // User links are looked up by id through it rather than taken from _realm.
                    await _realm.WriteAsync((realm) =>
                    {
                        bloodPressure.TestSituation =
                            realm.All<TestSituation>().FirstOrDefault(t => t.Id == bloodPressure.TestSituationId);

                        bloodPressure.User =
                            realm.All<User>().FirstOrDefault(u => u.Id == bloodPressure.UserId);

                        // Passing false adds the object as new rather than upserting it, so a
                        // primary key that already exists makes the write fail and lands in the
                        // catch.
                        realm.Add(bloodPressure, false);
                    });
                }
                else
                {
                    // A synchronous Write on _realm is used here because _bloodPressure belongs to
                    // that instance.
                    _realm.Write(() =>
                    {
                        _bloodPressure.Comments = Comments;
                        _bloodPressure.DbValue = DbValue.Value;
                        _bloodPressure.SbValue = SbValue.Value;
                        _bloodPressure.TestSituationId = SelectedTestSituation.Id;
                        _bloodPressure.TestSituation = SelectedTestSituation;
                        _bloodPressure.HeartRate = HeartRate;
                        _bloodPressure.TestDate = TestDate.Add(TestTime);
                        // Every edit sets ISV back to false.
                        _bloodPressure.ISV = false;
                        _bloodPressure.UserMedicalDeviceId = SelectedDevice?.UserMedicalDeviceId;
                    });
                }
            }
            catch (Exception e)
            {
                // The failure is reported with the current user id; the return skips the
                // navigation back so the entered values stay on screen, while finally still clears
                // IsBusy.
                Crashes.TrackError(e, new Dictionary<string, string> {{"UserId", Settings.CurrentUserId}});
                await _pageDialogService.DisplayAlertAsync(null, Resources.SaveWasNotSuccessful, Resources.Ok);
                return;
            }
            finally
            {
                IsBusy = false;
            }

            // Reached only after a successful add or update.
            await _navigationService.GoBackAsync();
        }

        private void FillLookups()
        {
            // Deleted situations are left out, so an edited record whose situation was deleted
            // ends up with no selected situation.
            TestSituations = _realm.All<TestSituation>()
                .Where(s => !s.IsDeleted)
                .ToList();
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Runs on every navigation, so a device added on the modal page shows up after
            // returning.
            LoadBloodPressureDevices();

            // Lookups and record loading happen only on a new navigation, so coming back from the
            // device page does not overwrite values the user is still editing.
            if (parameters.GetNavigationMode() == NavigationMode.New)
            {
                FillLookups();

                //input id means edit mode
                if (parameters.ContainsKey("BloodPressureId"))
                {
                    // A "BloodPressureId" value that cannot be read as a string falls through to
                    // the ArgumentException below.
                    if (parameters.TryGetValue<string>("BloodPressureId", out var bloodPressureId))
                    {
                        // Looks up the record by its string primary key; a missing record stops
                        // navigation with an exception rather than opening an empty form.
                        _bloodPressure = _realm.Find<BloodPressure>(bloodPressureId);

                        if (_bloodPressure == null)
                        {
                            throw new ArgumentOutOfRangeException("BloodPressure with the given id was not found. \n ID = " + bloodPressureId);
                        }

                        // The stored offset time is converted to local time before being split
                        // into the date and time pickers.
                        TestDate = _bloodPressure.TestDate.LocalDateTime.Date;
                        TestTime = _bloodPressure.TestDate.LocalDateTime.TimeOfDay;
                        HeartRate = _bloodPressure.HeartRate;
                        SbValue = _bloodPressure.SbValue;
                        DbValue = _bloodPressure.DbValue;
                        Comments = _bloodPressure.Comments;

                        // Yields null when the id is not among the non-deleted situations, and
                        // throws if two loaded situations share that id.
                        SelectedTestSituation =
                            TestSituations.SingleOrDefault(situation => situation.Id == _bloodPressure.TestSituationId);

                        // A device linked to the record but no longer active, or deleted, is
                        // missing from the loaded list; it is added back only when the record
                        // still links to a device.
                        if (_bloodPressure.UserMedicalDevice != null &&
                            BloodPressureDevices.Any(d => d.UserMedicalDeviceId == _bloodPressure.UserMedicalDeviceId) == false)
                        {
                            var device = new UserMedicalDeviceViewModel
                            {
                                MedicalDeviceId = _bloodPressure.UserMedicalDevice.MedicalDeviceId,
                                DeviceTitle = _bloodPressure.UserMedicalDevice.MedicalDevice.Mark + " - " + _bloodPressure.UserMedicalDevice.MedicalDevice.Model,
                                DeviceImage = _bloodPressure.UserMedicalDevice.MedicalDevice.Image,
                                UserMedicalDeviceId = _bloodPressure.UserMedicalDevice.Id
                            };

                            // A new list, so the bound picker sees the appended device.
                            BloodPressureDevices = BloodPressureDevices.Append(device).ToList();
                        }

                        // Selection works only because the device is now in the list; otherwise
                        // the picker would show nothing for an existing link.
                        SelectedDevice = BloodPressureDevices
                            .FirstOrDefault(d => d.UserMedicalDeviceId == _bloodPressure.UserMedicalDeviceId);

                        // Returning here skips the create-mode defaults below, which would
                        // otherwise replace the loaded situation and device.
                        return;
                    }

                    throw new ArgumentException($"{parameters["BloodPressureId"]} is not a GUID");
                }

                // In create mode the situation flagged IsDefault is preselected; it stays null if
                // none is flagged.
                SelectedTestSituation = TestSituations.FirstOrDefault(t => t.IsDefault);

                // When the user owns exactly one device it is picked for them; with zero or
                // several the choice is left empty.
                if (BloodPressureDevices != null && BloodPressureDevices.Count == 1)
                {
                    SelectedDevice = BloodPressureDevices.First();
                }
            }
            else if (parameters.GetNavigationMode() == NavigationMode.Back)
            {
                // After returning from the device page, the single-device case is selected again;
                // with several devices the current choice is kept.
                if (BloodPressureDevices != null && BloodPressureDevices.Count == 1)
                {
                    SelectedDevice = BloodPressureDevices.First();
                }
            }
        }
    }
}
