/*
 * A view model for a page that adds or edits an HbA1c test stored in Realm. OnNavigatedTo loads an
 * existing BloodGlucose record when it is given a "TestId" parameter, and it also takes a
 * "TestDate" parameter. Setting HbA1c recomputes the BloodGlucose text shown on the page.
 * SaveCommand either inserts a new record or updates the loaded one, then navigates back. All
 * Realm access goes through the instance opened in the constructor.
 */
using JalviVo.Helpers;
using JalviVo.Models;
using JalviVo.Strings;
using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using Prism.Logging;
using Prism.Navigation;
using Prism.Services;
using Realms;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace JalviVo.ViewModels
{
    public class EditHbA1cPageViewModel : ValidationBase
    {
        private readonly ILogger _logger;
        private readonly Realm _realm;

        private BloodGlucose _selectedBloodGlucose;
        private DateTime _testDate;
        private string _bloodGlucose;
        private string _description;
        private decimal? _hbA1c;

        public EditHbA1cPageViewModel(
            INavigationService navigationService,
            IPageDialogService pageDialogService,
            IDeviceService deviceService,
            ILogger logger)
            : base(navigationService, pageDialogService, deviceService)
        {
            _logger = logger;
            _realm = Realm.GetInstance(App.RealmConfiguration);
        }

        #region Properties

        public DateTime TestDate
        {
            get => _testDate;
            set
            {
                // Returning early on an equal value skips validation and the change notifications.
                if (DateTime.Equals(_testDate, value))
                    return;

                // Validation runs on the new value before it is stored, so errors reflect the
                // value being assigned.
                ValidateProperty(value);
                SetProperty(ref _testDate, value);
                OnPropertyChanged();
            }
        }

        public string BloodGlucose
        {
            get => _bloodGlucose;
            set
            {
                if (string.Equals(_bloodGlucose, value, StringComparison.Ordinal))
                    return;

                SetProperty(ref _bloodGlucose, value);
                OnPropertyChanged();
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                if (string.Equals(_description, value, StringComparison.Ordinal))
                    return;

                ValidateProperty(value);
                SetProperty(ref _description, value);
                OnPropertyChanged();
            }
        }

        [Required(ErrorMessage = "مقدار HbA1c را وارد کنید")]
        public decimal? HbA1c
        {
            get => _hbA1c;
            set
            {
                // Reads through the getter, which returns the backing field, so this is the same
                // check as comparing with _hbA1c.
                if (Nullable.Equals(HbA1c, value))
                    return;

                ValidateProperty(value);
                // The derived glucose text is recomputed only when the value really changes and is
                // non-null. Clearing HbA1c leaves the previous BloodGlucose text in place.
                // ToString uses the current culture's number format.
                if (SetProperty(ref _hbA1c, value))
                    if (value is decimal c)
                        BloodGlucose = CalculateBloodGlucoseFromHbA1c(c).ToString();
                OnPropertyChanged();
            }
        }

        #endregion Properties

        #region Commands

        private DelegateCommand _saveCommand;

        /// <summary>
        /// ObservesCanExecute ties the command to IsNotBusy, so it is disabled while a save is
        /// running.
        /// </summary>
        public DelegateCommand SaveCommand =>
            _saveCommand ?? (_saveCommand = new DelegateCommand(ExecuteSaveCommandAsync).ObservesCanExecute(() => IsNotBusy));

        private async void ExecuteSaveCommandAsync()
        {
            // Validation errors are joined into one alert and nothing is written.
            if (HasErrors)
            {
                var errors = GetAllErrors();
                await _pageDialogService.DisplayAlertAsync(null, errors.ConcatAllInOne(), Resources.Ok);
                return;
            }

            try
            {
                IsBusy = true;
                if (_selectedBloodGlucose is null)
                {
                    // First throws if no TestState has this code, or if the current user has no
                    // non-deleted profile. The catch below reports that as a failed save.
                    var glucoseTestStateId = _realm.All<TestState>().First(t => t.Code == "801").Id;
                    var userProfile = _realm.All<UserProfile>().First(p =>
                        p.UserId == Settings.CurrentUserId && !p.IsDeleted);
                    var bloodGlucoseToSave = new BloodGlucose
                    {
                        Value = CalculateBloodGlucoseFromHbA1c(HbA1c.Value),
                        HbA1c = (double?) HbA1c,
                        TestDate = TestDate.Date.Add(TimeSpan.FromHours(12)),
                        Description = Description,
                        TestStateId = glucoseTestStateId,
                        UserId = Settings.CurrentUserId,
                        MinimumHbA1c = userProfile.MinimumHbA1c,
                        MaximumHbA1c = userProfile.MaximumHbA1c
                    };

                    // TestState and User are looked up again inside the write, through the realm
                    // passed to the callback, so the relationships point at objects from the
                    // instance doing the write. Passing false to Add inserts the object rather
                    // than updating an existing one.
                    await _realm.WriteAsync(realm =>
                    {
                        bloodGlucoseToSave.TestState = realm.All<TestState>()
                            .FirstOrDefault(t => t.Id == bloodGlucoseToSave.TestStateId);
                        bloodGlucoseToSave.User = realm.All<User>()
                            .FirstOrDefault(u => u.Id == bloodGlucoseToSave.UserId);
                        realm.Add(bloodGlucoseToSave, false);
                    });
                }
                else
                {
                    // Editing changes the managed object in a synchronous write. TestDate and the
                    // HbA1c limits are left as stored, and ISV is reset to false.
                    _realm.Write(() =>
                    {
                        _selectedBloodGlucose.HbA1c = (double?) HbA1c;
                        _selectedBloodGlucose.Value = CalculateBloodGlucoseFromHbA1c(HbA1c.Value);
                        _selectedBloodGlucose.Description = Description;
                        _selectedBloodGlucose.ISV = false;
                    });
                }

                await _navigationService.GoBackAsync();
            }
            catch (Exception ex)
            {
                // The failure is sent to App Center with the current user id, and the user sees a
                // generic alert.
                Crashes.TrackError(ex, new Dictionary<string, string>
                {
                    {"UserId", Settings.CurrentUserId}
                });
                await _pageDialogService.DisplayAlertAsync(null, Resources.SaveWasNotSuccessful, Resources.Ok);
            }
            finally
            {
                // Runs on success, failure and early exceptions alike, so the save command is
                // always enabled again.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Works in decimal and rounds to two places. For example, 7 gives (7 − 2.15) / 0.0915 ≈
        /// 53.0055, then 2.63 × 53.0055 + 15.01 ≈ 154.4144, which rounds to 154.41. Math.Round on a
        /// decimal rounds midpoints to even.
        /// </summary>
        private static double CalculateBloodGlucoseFromHbA1c(decimal hbA1C)
        {
            var eAG = (hbA1C - 2.15M) / 0.0915M;
            var BG = 2.63M * eAG + 15.01M;
            var scale = Math.Pow(10, 2);
            return (double) (Math.Round(BG * (decimal) scale) / (decimal) scale);
        }

        private DelegateCommand _cancelCommand;

        public DelegateCommand CancelCommand =>
            _cancelCommand ?? (_cancelCommand = new DelegateCommand(ExecuteCancelCommand));

        /// <summary>
        /// Leaves without writing anything.
        /// </summary>
        private async void ExecuteCancelCommand()
        {
            await _navigationService.GoBackAsync();
        }

        #endregion Commands

        #region Overrides

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            if (parameters.ContainsKey("TestId"))
            {
                var testId = (string) parameters["TestId"];
                // Find looks the record up by primary key. If it returns null, the page stays in
                // add mode and a save inserts a new record.
                _selectedBloodGlucose = _realm.Find<BloodGlucose>(testId);
                if (_selectedBloodGlucose != null)
                {
                    // Assigning through the property also validates the value and fills
                    // BloodGlucose.
                    HbA1c = (decimal?) _selectedBloodGlucose.HbA1c;
                    Description = _selectedBloodGlucose.Description;
                }
            }

            if (parameters.ContainsKey("TestDate"))
            {
                // TestDate changes only when the parameter is present. Otherwise it keeps its
                // default value.
                TestDate = (DateTime) parameters["TestDate"];
            }
        }

        #endregion Overrides
    }
}
