/*
 * A Prism view model backs a page that adds a new blood glucose test or edits a stored one, kept
 * in a Realm database. OnNavigatedTo fills the picker lists and devices from Realm, then reads the
 * navigation parameters to load an existing record or set defaults for a new one. The bound
 * properties validate user input through the base class. SaveCurrentTestAsync checks the
 * validation errors, then either builds and adds a new BloodGlucose or updates the loaded one in a
 * write transaction, and goes back. ExecuteNavigateToAddMedicalDevicesCommand opens the device
 * page, and the Back branch of OnNavigatedTo picks up its result.
 */
using JalviVo.Helpers;
using JalviVo.Models;
using JalviVo.Models.DTO;
using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using Prism.Logging;
using Prism.Navigation;
using Prism.Services;
using Realms;
using Syncfusion.DataSource.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Xamarin.Essentials;

namespace JalviVo.ViewModels
{
    public class EditBloodGlucosePageViewModel : ValidationBase
    {
        /// <summary>
        /// Created with the view model, so every query and every object this class holds (lists,
        /// selections, _selectedBloodGlucose) belongs to this instance and the thread that built
        /// it.
        /// </summary>
        private readonly Realm _realm = Realm.GetInstance(App.RealmConfiguration);
        /// <summary>
        /// Null for a new entry; holds the Realm-managed record in edit mode, and
        /// SaveCurrentTestAsync uses it to choose between adding and updating.
        /// </summary>
        private BloodGlucose _selectedBloodGlucose;
        private readonly ILogger _logger;

        public EditBloodGlucosePageViewModel(INavigationService navigationService, IPageDialogService pageDialogService,
            IDeviceService deviceService, ILogger logger) : base(navigationService, pageDialogService, deviceService)
        {
            _logger = logger;
            // Each command wraps an async void handler, so an exception escaping a handler is not
            // returned to the command; SaveCurrentTestAsync catches its own.
            SaveCurrentTestCommand = new DelegateCommand(SaveCurrentTestAsync);
            CancelCommand = new DelegateCommand(ClosePopupAsync);
            NavigateToAddMedicalDevicesCommand = new DelegateCommand(ExecuteNavigateToAddMedicalDevicesCommand);
            ClearSelectedItemCommand = new DelegateCommand(ExecuteClearSelectedItemCommand);
        }

        /// <summary>
        /// With no device selected, an edit stores a null UserMedicalDeviceId and a new record
        /// leaves the id unset.
        /// </summary>
        private void ExecuteClearSelectedItemCommand()
        {
            SelectedDevice = null;
        }
        private async void ExecuteNavigateToAddMedicalDevicesCommand()
        {
            // Adding a device needs a connection, so offline the method only shows an alert and
            // returns.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await _pageDialogService.DisplayAlertAsync("شما به اینترنت دسترسی ندارید", "برای ثبت دستگاه جدید شما باید به اینترنت متصل باشید ، لطفا اتصال خود را به اینترنت برقرار نمایید", "تایید");
                return;
            }
            var navigationPrameters = new NavigationParameters();
            navigationPrameters.Add("DeviceType", MedicalDeviceTypeCode.Glucometer.ToString());
            // Sends the devices already in the picker, turning each string MedicalDeviceId into a
            // Guid, so the device page can tell which ones the user already has.
            navigationPrameters.Add("UserSelectedDevices", BloodGlucoseDevices.Select(d => new UserMedicalDeviceShowDto { MedicalDeviceId = new Guid(d.MedicalDeviceId) }).ToList());
            // The third argument asks Prism for modal navigation; returning from it re-enters
            // OnNavigatedTo in Back mode.
            await _navigationService.NavigateAsync("AddMedicalDevicePage", navigationPrameters, true);
        }

        /// <summary>
        /// Goes back without writing; edits live only in these properties until a save.
        /// </summary>
        private async void ClosePopupAsync()
        {
            await _navigationService.GoBackAsync();
        }
        private async void SaveCurrentTestAsync()
        {
            // HasErrors reflects only the properties that went through ValidateProperty in their
            // setters; when any error exists, all messages are joined into one alert and nothing
            // is saved.
            if (HasErrors)
            {
                var errors = GetAllErrors();
                await _pageDialogService.DisplayAlertAsync(null, errors.ConcatAllInOne(), Strings.Resources.Ok);
                return;
            }

            IsBusy = true;
            try
            {
                if (_selectedBloodGlucose == null)
                {
                    // First throws when the current user has no live profile; that exception falls
                    // into the catch below, is reported and shows the failure alert.
                    var currentUserProfile = _realm.All<UserProfile>().Where(p => p.UserId == Settings.CurrentUserId && !p.IsDeleted).First();
                    // The profile's meal thresholds are copied onto the record, so later changes
                    // to the profile do not alter this test's stored limits.
                    var bloodGlucose = new BloodGlucose
                    {
                        RegularInsulinTypeId = RegularInsulinType?.Id,
                        NphInsulinTypeId = NPHInsulinType?.Id,
                        MixInsulinTypeId = MixInsulinType?.Id,
                        RegularInsulin = RegularInsulin,
                        NPHInsulin = NPHInsulin,
                        MixInsulin = MixInsulin,
                        Value = BloodAmount.Value,
                        TestDate = TestDate.Date.Add(TestTime),
                        Description = Description,
                        TestStateId = SelectedTestState.Id,
                        UserId = Settings.CurrentUserId,
                        MinimumAfterMeal = currentUserProfile.MinimumAfterMeal,
                        MinimumBeforeMeal = currentUserProfile.MinimumBeforeMeal,
                        MaximumAfterMeal = currentUserProfile.MaximumAfterMeal,
                        MaximumBeforeMeal = currentUserProfile.MaximumBeforeMeal
                    };
                    if (SelectedDevice != null)
                    {
                        bloodGlucose.UserMedicalDeviceId = SelectedDevice.UserMedicalDeviceId;
                    }
                    // The relationship objects are looked up inside the callback through its own
                    // realm argument rather than taken from the picker selections, so the new
                    // record links only to objects of the realm that adds it.
                    await _realm.WriteAsync((realm) =>
                    {
                        bloodGlucose.TestState = realm.All<TestState>().FirstOrDefault(t => t.Id == bloodGlucose.TestStateId);
                        bloodGlucose.User = realm.All<User>().FirstOrDefault(u => u.Id == bloodGlucose.UserId);
                        // Each insulin type is linked only when its id was chosen; a null id
                        // leaves the relationship empty.
                        if (bloodGlucose.MixInsulinTypeId != null)
                        {
                            bloodGlucose.MixInsulinType =
                                realm.All<MixInsulinType>().FirstOrDefault(t => t.Id == bloodGlucose.MixInsulinTypeId);
                        }
                        if (bloodGlucose.NphInsulinTypeId != null)
                        {
                            bloodGlucose.NphInsulinType =
                            realm.All<NphInsulinType>().FirstOrDefault(t => t.Id == bloodGlucose.NphInsulinTypeId);
                        }

                        if (bloodGlucose.RegularInsulinTypeId != null)
                        {
                            bloodGlucose.RegularInsulinType =
                            realm.All<RegularInsulinType>().FirstOrDefault(t => t.Id == bloodGlucose.RegularInsulinTypeId);
                        }
                        realm.Add(bloodGlucose);
                    });
                }
                else
                {
                    // _selectedBloodGlucose is managed by _realm, so its fields can be changed
                    // only inside a write transaction on that same instance; here the picker
                    // selections can be assigned directly because they come from _realm too.
                    _realm.Write(() =>
                    {
                        _selectedBloodGlucose.RegularInsulinTypeId = RegularInsulinType?.Id;
                        _selectedBloodGlucose.NphInsulinTypeId = NPHInsulinType?.Id;
                        _selectedBloodGlucose.MixInsulinTypeId = MixInsulinType?.Id;
                        _selectedBloodGlucose.RegularInsulinType = RegularInsulinType;
                        _selectedBloodGlucose.NphInsulinType = NPHInsulinType;
                        _selectedBloodGlucose.MixInsulinType = MixInsulinType;

                        _selectedBloodGlucose.RegularInsulin = RegularInsulin;
                        _selectedBloodGlucose.MixInsulin = MixInsulin;
                        _selectedBloodGlucose.NPHInsulin = NPHInsulin;

                        _selectedBloodGlucose.Value = BloodAmount.Value;
                        _selectedBloodGlucose.TestDate = TestDate.Date.Add(TestTime);
                        _selectedBloodGlucose.Description = Description;
                        _selectedBloodGlucose.TestStateId = SelectedTestState.Id;
                        _selectedBloodGlucose.TestState = SelectedTestState;
                        // ISV is set to false on every edit, whatever its earlier value.
                        _selectedBloodGlucose.ISV = false;
                        // A cleared device selection writes null, removing the link to the old
                        // device.
                        _selectedBloodGlucose.UserMedicalDeviceId = SelectedDevice?.UserMedicalDeviceId;
                    });
                }
                // Goes back only after the add or update finished without throwing.
                await _navigationService.GoBackAsync();
            }
            catch (Exception ex)
            {
                // The failure is reported with the current user id attached, and IsBusy is reset
                // in finally on both paths.
                Crashes.TrackError(ex,
                    new Dictionary<string, string>
                    {
                        {"UserId", Settings.CurrentUserId }
                    });
                await _pageDialogService.DisplayAlertAsync(null, Strings.Resources.SaveWasNotSuccessful, Strings.Resources.Ok);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Runs on each arrival at the page, including the return from the device page, so the
        /// lists and devices below are reloaded every time.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {

            // Assigning a new collection makes the TestStates setter select its first item, so the
            // test state falls back to the first by SortOrder unless a later step below sets it.
            TestStates = _realm.All<TestState>().Where(t => !t.IsDeleted).OrderBy(t => t.SortOrder).ToObservableCollection();
            RegularInsulinTypes = _realm.All<RegularInsulinType>().Where(t => !t.IsDeleted).OrderBy(t => t.SortOrder).ToObservableCollection();
            NphInsulinTypes = _realm.All<NphInsulinType>().Where(t => !t.IsDeleted).OrderBy(t => t.SortOrder).ToObservableCollection();
            MixInsulinTypes = _realm.All<MixInsulinType>().Where(t => !t.IsDeleted).OrderBy(t => t.SortOrder).ToObservableCollection();

            // Devices load before the edit branch, which matches the record's device against this
            // list.
            LoadBloodGlucoseDevices();
            var navigationMode = parameters.GetNavigationMode();
            if (navigationMode == NavigationMode.New)
            {
                // Only a fresh navigation reads parameters; a TestId that Find cannot resolve
                // leaves _selectedBloodGlucose null, so the defaults branch runs and a save adds a
                // new record.
                if (parameters.ContainsKey("TestId"))//Edit Mode
                {
                    var testId = (string)parameters["TestId"];
                    _selectedBloodGlucose = _realm.Find<BloodGlucose>(testId);
                    if (_selectedBloodGlucose != null)
                    {
                        SelectedTestState =
                            TestStates.SingleOrDefault(t => t.Id == _selectedBloodGlucose.TestState.Id);
                        // A stored TestDate in year 1 (the default DateTime year) is treated as
                        // having no time, so the current time of day is used; otherwise the stored
                        // local time is shown. TestDate itself is not copied from the record.
                        TestTime = _selectedBloodGlucose.TestDate.Year == new DateTime().Year ? DateTime.Now.TimeOfDay : _selectedBloodGlucose.TestDate.LocalDateTime.TimeOfDay;
                        BloodAmount = _selectedBloodGlucose.Value;
                        RegularInsulin = _selectedBloodGlucose.RegularInsulin;
                        MixInsulin = _selectedBloodGlucose.MixInsulin;
                        NPHInsulin = _selectedBloodGlucose.NPHInsulin;

                        // Each insulin type is matched by id in the freshly loaded list, so a
                        // deleted type (filtered out above) gives null.
                        RegularInsulinType = _selectedBloodGlucose.RegularInsulinTypeId != null ? RegularInsulinTypes.SingleOrDefault(t => t.Id == _selectedBloodGlucose.RegularInsulinTypeId) : null;
                        NPHInsulinType = _selectedBloodGlucose.NphInsulinTypeId != null ? NphInsulinTypes.SingleOrDefault(t => t.Id == _selectedBloodGlucose.NphInsulinTypeId) : null;
                        MixInsulinType = _selectedBloodGlucose.MixInsulinTypeId != null ? MixInsulinTypes.SingleOrDefault(t => t.Id == _selectedBloodGlucose.MixInsulinTypeId) : null;
                        Description = _selectedBloodGlucose.Description;
                        // When the record's device is missing from the active, non-deleted list, a
                        // picker item is built from the record itself so the stored device can
                        // still be shown and kept.
                        if (_selectedBloodGlucose.UserMedicalDevice != null &&
                            BloodGlucoseDevices.All(d => d.UserMedicalDeviceId != _selectedBloodGlucose.UserMedicalDeviceId))
                        {
                            var selectedDevice = new UserMedicalDeviceViewModel
                            {
                                MedicalDeviceId = _selectedBloodGlucose.UserMedicalDevice.MedicalDeviceId,
                                DeviceTitle = _selectedBloodGlucose.UserMedicalDevice.MedicalDevice.Mark + " - " +
                                              _selectedBloodGlucose.UserMedicalDevice.MedicalDevice.Model,
                                DeviceImage = _selectedBloodGlucose.UserMedicalDevice.MedicalDevice.Image,
                                UserMedicalDeviceId = _selectedBloodGlucose.UserMedicalDevice.Id
                            };
                            // A new list, so the bound picker sees the appended device.
                            BloodGlucoseDevices = BloodGlucoseDevices.Append(selectedDevice).ToList();
                        }
                        // Matches by UserMedicalDeviceId; a record with no device gives null.
                        SelectedDevice = BloodGlucoseDevices.FirstOrDefault(d => d.UserMedicalDeviceId == _selectedBloodGlucose.UserMedicalDeviceId);
                    }
                    else
                    {
                        // When the user has exactly one glucometer, it is preselected.
                        if (BloodGlucoseDevices != null && BloodGlucoseDevices.Count == 1)
                        {
                            SelectedDevice = BloodGlucoseDevices.First();
                        }
                        // Each insulin type defaults to the profile's choice, or, when the profile
                        // has none, to the first type marked IsDefault; either lookup can give
                        // null.
                        var currentUserProfile = _realm.All<UserProfile>().Where(p => p.UserId == Settings.CurrentUserId && !p.IsDeleted).First();
                        if (currentUserProfile.RegularInsulinTypeId == null)
                        {
                            RegularInsulinType = RegularInsulinTypes.FirstOrDefault(t => t.IsDefault);
                        }
                        else
                        {
                            RegularInsulinType = RegularInsulinTypes.FirstOrDefault(t => t.Id == currentUserProfile.RegularInsulinTypeId);
                        }

                        if (currentUserProfile.NphInsulinTypeId == null)
                        {
                            NPHInsulinType = NphInsulinTypes.FirstOrDefault(t => t.IsDefault);
                        }
                        else
                        {
                            NPHInsulinType = NphInsulinTypes.FirstOrDefault(t => t.Id == currentUserProfile.NphInsulinTypeId);

                        }
                        if (currentUserProfile.MixInsulinTypeId == null)
                        {
                            MixInsulinType = MixInsulinTypes.FirstOrDefault(t => t.IsDefault);
                        }
                        else
                        {
                            MixInsulinType = MixInsulinTypes.FirstOrDefault(t => t.Id == currentUserProfile.MixInsulinTypeId);
                        }
                    }
                }

                // A TestDate parameter replaces today's date, and a TestStateId parameter
                // overrides the state chosen above, since these run after the edit branch.
                if (parameters.ContainsKey("TestDate"))
                {
                    TestDate = (DateTime)parameters["TestDate"];
                }
                if (parameters.ContainsKey("TestStateId"))
                {
                    SelectedTestState = TestStates.FirstOrDefault(t => t.Id == (string)parameters["TestStateId"]);
                }

            }
            else if (navigationMode == NavigationMode.Back)
            {
                // After returning from the device page the list has just been reloaded, so a newly
                // added sole device becomes selected.
                if (BloodGlucoseDevices != null && BloodGlucoseDevices.Count == 1)
                {
                    SelectedDevice = BloodGlucoseDevices.First();
                }
            }
            base.OnNavigatedTo(parameters);
        }
        private void LoadBloodGlucoseDevices()
        {
            // The first filter runs as a Realm query; ToList loads the results, and the check
            // through MedicalDevice and its MedicalDeviceType then runs in memory, keeping only
            // glucometers whose device is not deleted.
            var currentUserBloodGlucoseDevices = _realm.All<UserMedicalDevice>().Where(u => u.IsActive && !u.IsDeleted).ToList().Where(b => b.MedicalDevice.MedicalDeviceType.MedicalDeviceTypeCode == (int)MedicalDeviceTypeCode.Glucometer && !b.MedicalDevice.IsDeleted).ToList();

            // Builds a new list of picker items, each titled as Mark and Model joined by " - ".
            BloodGlucoseDevices = currentUserBloodGlucoseDevices.Select(umd => new UserMedicalDeviceViewModel
            {
                UserMedicalDeviceId = umd.Id,
                DeviceImage = umd.MedicalDevice.Image,
                DeviceTitle = umd.MedicalDevice.Mark + " - " + umd.MedicalDevice.Model,
                MedicalDeviceId = umd.MedicalDeviceId
            }).ToList();
        }

        /// <summary>
        /// Set by the picker, by ExecuteClearSelectedItemCommand and by the auto-selection in
        /// OnNavigatedTo; read by both save paths.
        /// </summary>
        public UserMedicalDeviceViewModel SelectedDevice
        {
            get => _selectedDevice;
            set => SetProperty(ref _selectedDevice, value);
        }

        public List<UserMedicalDeviceViewModel> BloodGlucoseDevices
        {
            get => _bloodGlucoseDevices;
            set => SetProperty(ref _bloodGlucoseDevices, value);
        }



        /// <summary>
        /// Defaults to the day the view model is built; OnNavigatedTo may replace it from a
        /// parameter.
        /// </summary>
        private DateTime _testDate = DateTime.Today;
        public DateTime TestDate
        {
            get => _testDate;
            set => SetProperty(ref _testDate, value);
        }
        /// <summary>
        /// Captures the clock when the view model is built, not when the page is shown.
        /// </summary>
        private TimeSpan _testTime = DateTime.Now.TimeOfDay;
        public TimeSpan TestTime
        {
            get => _testTime;
            set => SetProperty(ref _testTime, value);
        }
        /// <summary>
        /// Required fails on null; the pattern matches only text with no minus sign, so a negative
        /// amount such as -5 (text "-5") fails it.
        /// </summary>
        [Required(ErrorMessage = "مقدار قند خون را وارد نمایید"), RegularExpression("^((?!-).)*$", ErrorMessage = "مقدار قند خون را وارد نمایید")]
        public double? BloodAmount
        {
            get => _bloodAmount;
            set
            {
                // An unchanged value returns early, so validation runs only on real changes and
                // sees the incoming value before it is stored.
                if (BloodAmount == value) return;
                ValidateProperty(value, "BloodAmount");
                SetProperty(ref _bloodAmount, value);
            }
        }

        public double? RegularInsulin
        {
            get => _regularInsulin;
            set
            {
                // Each insulin amount follows the same order: skip when equal, validate the new
                // value, then store it.
                if (RegularInsulin == value) return;
                ValidateProperty(value, "RegularInsulin");
                SetProperty(ref _regularInsulin, value);
            }
        }

        public RegularInsulinType RegularInsulinType
        {
            get => _regularInsulinType;
            set
            {
                // Types are compared by reference, so the same type from a reloaded list still
                // counts as a change and is validated again.
                if (_regularInsulinType == value) return;
                ValidateProperty(value, "RegularInsulinType");
                SetProperty(ref _regularInsulinType, value);
            }
        }

        public ObservableCollection<RegularInsulinType> RegularInsulinTypes
        {
            get => _regularInsulinTypes;
            set
            {
                // Reference comparison: a list with the same content but a new instance is still
                // assigned.
                if (RegularInsulinTypes == value) return;
                SetProperty(ref _regularInsulinTypes, value);
            }
        }

        public double? NPHInsulin
        {
            get => _nphInsulin;
            set
            {
                if (NPHInsulin == value) return;
                ValidateProperty(value, "NPHInsulin");
                SetProperty(ref _nphInsulin, value);
            }
        }

        public NphInsulinType NPHInsulinType
        {
            get => _nphInsulinType;
            set
            {
                if (_nphInsulinType == value) return;
                ValidateProperty(value, "NPHInsulinType");
                SetProperty(ref _nphInsulinType, value);
            }
        }

        public ObservableCollection<NphInsulinType> NphInsulinTypes
        {
            get => _nphInsulinTypes;
            set
            {
                if (NphInsulinTypes == value) return;
                SetProperty(ref _nphInsulinTypes, value);
            }
        }

        public double? MixInsulin
        {
            get => _mixInsulin;
            set
            {
                if (MixInsulin == value) return;
                ValidateProperty(value, "MixInsulin");
                SetProperty(ref _mixInsulin, value);
            }
        }

        public MixInsulinType MixInsulinType
        {
            get => _mixInsulinType;
            set
            {
                if (_mixInsulinType == value) return;
                ValidateProperty(value, "MixInsulinType");
                SetProperty(ref _mixInsulinType, value);
            }
        }

        public ObservableCollection<MixInsulinType> MixInsulinTypes
        {
            get => _mixInsulinTypes;
            set
            {
                if (MixInsulinTypes == value) return;
                SetProperty(ref _mixInsulinTypes, value);
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                // Ordinal comparison treats null and an empty string as different, so switching
                // between them validates again.
                if (string.Equals(_description, value, StringComparison.Ordinal))
                    return;
                ValidateProperty(value, "Description");
                SetProperty(ref _description, value);
            }
        }

        public ObservableCollection<TestState> TestStates
        {
            get => _testStates;
            set
            {
                // Every new collection also resets SelectedTestState to its first item, or to null
                // when it is empty.
                if (TestStates == value) return;
                SetProperty(ref _testStates, value);
                SelectedTestState = value.FirstOrDefault();

            }
        }

        public TestState SelectedTestState
        {
            get => _selectedTestState;
            set
            {
                // Only the matching item from TestStates or a parameter lookup is assigned here;
                // no validation runs, and a null state makes both save paths throw into their
                // catch.
                if (_selectedTestState == value) return;
                SetProperty(ref _selectedTestState, value);
            }
        }

        /// <summary>
        /// Each command is created once in the constructor with no can-execute check, so it is
        /// always enabled.
        /// </summary>
        public DelegateCommand NavigateToAddMedicalDevicesCommand { get; }
        public DelegateCommand SaveCurrentTestCommand { get; }

        public DelegateCommand CancelCommand { get; }
        public DelegateCommand ClearSelectedItemCommand { get; }
        /// <summary>
        /// Backing fields for the bound properties above; only the property setters should write
        /// them, so validation and change notification run.
        /// </summary>
        private List<UserMedicalDeviceViewModel> _bloodGlucoseDevices;
        private UserMedicalDeviceViewModel _selectedDevice;
        private double? _bloodAmount;
        private double? _regularInsulin;
        private RegularInsulinType _regularInsulinType;
        private ObservableCollection<RegularInsulinType> _regularInsulinTypes;
        private double? _nphInsulin;
        private NphInsulinType _nphInsulinType;
        private ObservableCollection<NphInsulinType> _nphInsulinTypes;
        private double? _mixInsulin;
        private MixInsulinType _mixInsulinType;
        private ObservableCollection<MixInsulinType> _mixInsulinTypes;
        private string _description;
        private ObservableCollection<TestState> _testStates;
        private TestState _selectedTestState;

    }
}
