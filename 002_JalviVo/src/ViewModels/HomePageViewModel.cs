/*
 * Backs the home page with the signed-in user's health records, read from the local Realm
 * database, and with the controls for syncing them to the server. Each time the page is shown,
 * OnNavigatedTo reloads the blood pressure, weight and blood glucose lists for
 * Settings.CurrentUserId and recomputes the latest weight and BMI. It then splits the glucose list
 * by test state code. Sync runs on command and, after the first navigation, every two minutes on a
 * device timer until Destroy sets the flag that stops it. Progress from the sync service reaches
 * ProgressValue through an event that the constructor subscribes and Destroy removes.
 */
using JalviVo.Helpers;
using JalviVo.Models;
using JalviVo.Services;
using JalviVo.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MvvmHelpers;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Realms;
using Xamarin.Essentials;
using System.Threading.Tasks;
using JalviVo.Strings;

namespace JalviVo.ViewModels
{
    public class HomePageViewModel : ViewModelBase
    {
        private readonly ISyncService _syncService;

        /// <summary>
        /// Opened once with the app's configuration and used by every Update method and by the
        /// profile lookup after login.
        /// </summary>
        private readonly Realm _realm;
        /// <summary>
        /// Set by Destroy and read by RunIntervalSync, whose false return ends the repeating timer.
        /// </summary>
        private bool _isViewModelDestroyed;

        private bool _isSyncing;
        private int _progressValue;
        private int _syncButtonRotation;

        /// <summary>
        /// Option lists for the chart pickers, filled once in the constructor; the blood pressure
        /// and heart rate lists carry one more option than the weight and glucose lists.
        /// </summary>
        private ObservableCollection<string> _bloodPressureChartTypes;
        private ObservableCollection<string> _heartRateChartTypes;
        private ObservableCollection<string> _weightChartTypes;
        private ObservableCollection<string> _bloodGlucoseChartTypes;

        private IList<BloodPressure> _bloodPressures;
        private IList<Weight> _weights;
        private IList<BloodGlucose> _bloodGlucoses;

        /// <summary>
        /// Subsets of _bloodGlucoses, one per test state code, all rebuilt together by
        /// UpdateBloodGlucoses.
        /// </summary>
        private IList<BloodGlucose> _beforeBfBloodGlucoses;
        private IList<BloodGlucose> _afterBfBloodGlucoses;
        private IList<BloodGlucose> _beforeLunchBloodGlucoses;
        private IList<BloodGlucose> _afterLunchBloodGlucoses;
        private IList<BloodGlucose> _beforeDinnerBloodGlucoses;
        private IList<BloodGlucose> _afterDinnerBloodGlucoses;
        private IList<BloodGlucose> _otherBloodGlucoses;
        private IList<BloodGlucose> _hbA1cBloodGlucoses;

        /// <summary>
        /// Null when the user has no weight record; otherwise derived from the latest weight and
        /// _height in UpdateCurrentUserStatus.
        /// </summary>
        private decimal? _bmi;
        private int _height;
        private decimal? _currentWeight;
        private DateTime? _weightMeasurementTime;

        public HomePageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IDeviceService deviceService, ISyncService syncService)
            : base(navigationService, pageDialogService, deviceService)
        {
            // The handler is subscribed before any page appears, so percent updates from syncs
            // started by the command or the timer reach the progress bar. Destroy removes it, so
            // the service's event no longer references this view model.
            _realm = Realm.GetInstance(App.RealmConfiguration);
            _syncService = syncService;
            _syncService.CompletedPercentChanged += SyncServiceOnCompletedPercentChanged;

            SyncNowCommand = new DelegateCommand(SyncNowAsync);
            NavigateToCommand = new DelegateCommand<string>(NavigateToPageAsync);

            BloodPressureChartTypes = new ObservableCollection<string> { "ستونی", "میله ای", "دایره ای", "سطحی", "خطی" };
            HeartRateChartTypes = new ObservableCollection<string> { "ستونی", "میله ای", "دایره ای", "سطحی", "خطی" };
            WeightChartTypes = new ObservableCollection<string> { "ستونی", "میله ای", "سطحی", "خطی" };
            BloodGlucoseChartTypes = new ObservableCollection<string> { "ستونی", "میله ای", "سطحی", "خطی" };
        }

        public DelegateCommand SyncNowCommand { get; }
        public DelegateCommand<string> NavigateToCommand { get; }

        /// <summary>
        /// A null page name becomes an empty string before it reaches Prism, and navigation here is
        /// always non-modal.
        /// </summary>
        private async void NavigateToPageAsync(string pageName)
        {
            await _navigationService.NavigateAsync(pageName ?? "", null, useModalNavigation: false);
        }

        private async void SyncServiceOnSyncFullyCompletedSuccessfully(object sender, EventArgs eventArgs)
        {
            await Task.Delay(1100);
            SyncButtonRotation = 0;
            ProgressValue = 100;
            await _pageDialogService.DisplayAlertAsync(null, Resources.SyncWasSuccessful, Resources.Ok);
        }

        private void SyncServiceOnCompletedPercentChanged(object sender, PercentChangedEventArgs percentChangedEventArgs)
        {
            // The reported percent is shown one lower, so a service report of 100 leaves the bar
            // at 99.
            ProgressValue = percentChangedEventArgs.CompletedPercent - 1;
        }

        /// <summary>
        /// Waits for the manual sync to finish and shows an alert only when it reports failure. It
        /// then clears IsSyncing whether or not the sync succeeded.
        /// </summary>
        private async void SyncNowAsync()
        {
            bool isSyncedSuccessfully = await _syncService.SyncWithServerAsync(SyncConfigurations.ManualSyncConfig);

            if (isSyncedSuccessfully == false)
            {
                await _pageDialogService.DisplayAlertAsync(null, Resources.SyncFailed, Resources.Ok);
            }

            IsSyncing = false;
        }

        /// <summary>
        /// Like every property below, the setter returns early when the value is unchanged, then
        /// stores it through SetProperty and raises the change for its own name.
        /// </summary>
        public bool IsSyncing
        {
            get => _isSyncing;
            set
            {
                if (_isSyncing == value)
                    return;
                SetProperty(ref _isSyncing, value);
                OnPropertyChanged(nameof(IsSyncing));
            }
        }

        /// <summary>
        /// Fed by SyncServiceOnCompletedPercentChanged while a sync reports progress.
        /// </summary>
        public int ProgressValue
        {
            get => _progressValue;
            set
            {
                if (_progressValue == value)
                    return;
                SetProperty(ref _progressValue, value);
                OnPropertyChanged(nameof(ProgressValue));
            }
        }

        public int SyncButtonRotation
        {
            get => _syncButtonRotation;
            set
            {
                if (_syncButtonRotation == value)
                    return;
                SetProperty(ref _syncButtonRotation, value);
                OnPropertyChanged(nameof(SyncButtonRotation));
            }
        }

        public ObservableCollection<string> BloodPressureChartTypes
        {
            get => _bloodPressureChartTypes;
            set
            {
                if (Equals(BloodPressureChartTypes, value))
                    return;
                SetProperty(ref _bloodPressureChartTypes, value);
                OnPropertyChanged(nameof(BloodPressureChartTypes));
            }
        }

        public ObservableCollection<string> HeartRateChartTypes
        {
            get => _heartRateChartTypes;
            set
            {
                if (Equals(HeartRateChartTypes, value))
                    return;
                SetProperty(ref _heartRateChartTypes, value);
                OnPropertyChanged(nameof(HeartRateChartTypes));
            }
        }

        public ObservableCollection<string> WeightChartTypes
        {
            get => _weightChartTypes;
            set
            {
                if (Equals(WeightChartTypes, value))
                    return;
                SetProperty(ref _weightChartTypes, value);
                OnPropertyChanged(nameof(WeightChartTypes));
            }
        }

        public ObservableCollection<string> BloodGlucoseChartTypes
        {
            get => _bloodGlucoseChartTypes;
            set
            {
                if (Equals(BloodGlucoseChartTypes, value))
                    return;
                SetProperty(ref _bloodGlucoseChartTypes, value);
                OnPropertyChanged(nameof(BloodGlucoseChartTypes));
            }
        }

        /// <summary>
        /// Equals on two lists compares references here, so each Update call, which builds a new
        /// list, raises the change even when the contents are the same.
        /// </summary>
        public IList<BloodPressure> BloodPressures
        {
            get => _bloodPressures;
            set
            {
                if (Equals(BloodPressures, value))
                    return;
                SetProperty(ref _bloodPressures, value);
                OnPropertyChanged(nameof(BloodPressures));
            }
        }

        public IList<Weight> Weights
        {
            get => _weights;
            set
            {
                if (Equals(Weights, value))
                    return;
                SetProperty(ref _weights, value);
                OnPropertyChanged(nameof(Weights));
            }
        }

        public IList<BloodGlucose> BloodGlucoses
        {
            get => _bloodGlucoses;
            set
            {
                if (Equals(BloodGlucoses, value))
                    return;
                SetProperty(ref _bloodGlucoses, value);
                OnPropertyChanged(nameof(BloodGlucoses));
            }
        }

        public IList<BloodGlucose> BeforeBfBloodGlucoses
        {
            get => _beforeBfBloodGlucoses;
            set
            {
                if (Equals(BeforeBfBloodGlucoses, value))
                    return;
                SetProperty(ref _beforeBfBloodGlucoses, value);
                OnPropertyChanged(nameof(BeforeBfBloodGlucoses));
            }
        }

        public IList<BloodGlucose> AfterBfBloodGlucoses
        {
            get => _afterBfBloodGlucoses;
            set
            {
                if (Equals(AfterBfBloodGlucoses, value))
                    return;
                SetProperty(ref _afterBfBloodGlucoses, value);
                OnPropertyChanged(nameof(AfterBfBloodGlucoses));
            }
        }

        public IList<BloodGlucose> BeforeLunchBloodGlucoses
        {
            get => _beforeLunchBloodGlucoses;
            set
            {
                if (Equals(BeforeLunchBloodGlucoses, value))
                    return;
                SetProperty(ref _beforeLunchBloodGlucoses, value);
                OnPropertyChanged(nameof(BeforeLunchBloodGlucoses));
            }
        }

        public IList<BloodGlucose> AfterLunchBloodGlucoses
        {
            get => _afterLunchBloodGlucoses;
            set
            {
                if (Equals(AfterLunchBloodGlucoses, value))
                    return;
                SetProperty(ref _afterLunchBloodGlucoses, value);
                OnPropertyChanged(nameof(AfterLunchBloodGlucoses));
            }
        }

        public IList<BloodGlucose> BeforeDinnerBloodGlucoses
        {
            get => _beforeDinnerBloodGlucoses;
            set
            {
                if (Equals(BeforeDinnerBloodGlucoses, value))
                    return;
                SetProperty(ref _beforeDinnerBloodGlucoses, value);
                OnPropertyChanged(nameof(BeforeDinnerBloodGlucoses));
            }
        }

        public IList<BloodGlucose> AfterDinnerBloodGlucoses
        {
            get => _afterDinnerBloodGlucoses;
            set
            {
                if (Equals(AfterDinnerBloodGlucoses, value))
                    return;
                SetProperty(ref _afterDinnerBloodGlucoses, value);
                OnPropertyChanged(nameof(AfterDinnerBloodGlucoses));
            }
        }

        public IList<BloodGlucose> OtherBloodGlucoses
        {
            get => _otherBloodGlucoses;
            set
            {
                if (Equals(OtherBloodGlucoses, value))
                    return;
                SetProperty(ref _otherBloodGlucoses, value);
                OnPropertyChanged(nameof(OtherBloodGlucoses));
            }
        }

        public IList<BloodGlucose> HbA1cBloodGlucoses
        {
            get => _hbA1cBloodGlucoses;
            set
            {
                if (Equals(HbA1cBloodGlucoses, value))
                    return;
                SetProperty(ref _hbA1cBloodGlucoses, value);
                OnPropertyChanged(nameof(HbA1cBloodGlucoses));
            }
        }

        /// <summary>
        /// Also raises BMIStatus, which is computed from _bmi and has no backing field, so bindings
        /// to it refresh whenever BMI changes.
        /// </summary>
        public decimal? BMI
        {
            get => _bmi;
            set
            {
                if (BMI == value)
                    return;
                SetProperty(ref _bmi, value);
                OnPropertyChanged(nameof(BMIStatus));
                OnPropertyChanged(nameof(BMI));
            }
        }

        /// <summary>
        /// Bands are below 18.5, from 18.5 up to but not including 25, from 25 up to 30, and 30 or
        /// more. For example, 24.99 falls in the second band and 25.00 in the third. A null BMI
        /// gives an empty string.
        /// </summary>
        public string BMIStatus
        {
            get
            {
                if (_bmi != null)
                {
                    if (_bmi < 18.5m)
                        return "کمبود وزن";

                    if (_bmi >= 18.5m && _bmi < 25)
                        return "طبیعی";

                    if (_bmi >= 25 && _bmi < 30)
                        return "اضافه وزن";

                    if (_bmi >= 30)
                        return "اضافه وزن (Obese)";
                    
                }

                return string.Empty;
            }
        }

        public int Height
        {
            get => _height;
            set
            {
                if (_height == value)
                    return;
                SetProperty(ref _height, value);
                OnPropertyChanged(nameof(Height));
            }
        }

        public decimal? CurrentWeight
        {
            get => _currentWeight;
            set
            {
                if (CurrentWeight == value)
                    return;
                SetProperty(ref _currentWeight, value);
                OnPropertyChanged(nameof(CurrentWeight));
            }
        }

        public DateTime? WeightMeasurementTime
        {
            get => _weightMeasurementTime;
            set
            {
                if (WeightMeasurementTime == value)
                    return;
                SetProperty(ref _weightMeasurementTime, value);
                OnPropertyChanged(nameof(WeightMeasurementTime));
            }
        }

        /// <summary>
        /// Lists reload first, then UpdateCurrentUserStatus, which throws if the current user has
        /// no undeleted profile.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            UpdateBloodPressures();
            UpdateWeights();
            UpdateBloodGlucoses();
            UpdateCurrentUserStatus();
            
            // This branch runs only after login and with internet access. The 2.5 s delay comes
            // before the profile check, and the profile page opens modally only if the profile
            // exists and ShowProfileOnNextLogin is set. Because this branch awaits, the timer
            // below starts only after the delay and any profile navigation have finished.
            if (parameters.ContainsKey("NavigateFromLoginPage"))
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    await Task.Delay(2500);
                    
                    UserProfile profile = _realm.All<UserProfile>().FirstOrDefault(u => u.UserId == Settings.CurrentUserId);
                    if (profile != null && profile.ShowProfileOnNextLogin)
                    {
                        await _navigationService.NavigateAsync("UserProfilePage", null, useModalNavigation: true);
                    }
                }
            }

            // Started on the first arrival only: the timer of this view model keeps running when
            // the page is shown again.
            if (parameters.GetNavigationMode() == NavigationMode.New)
                _deviceService.StartTimer(TimeSpan.FromMinutes(2), RunIntervalSync);
        }

        /// <summary>
        /// Stops the interval timer indirectly: the flag makes the next RunIntervalSync tick return
        /// false.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            _isViewModelDestroyed = true;
            _syncService.CompletedPercentChanged -= SyncServiceOnCompletedPercentChanged;
        }

        private bool RunIntervalSync()
        {
            // Returning false ends the repeating timer, and true keeps it firing every two
            // minutes. The sync task is not awaited, so the callback returns at once and a failure
            // in that task is not observed here.
            if (_isViewModelDestroyed)
                return false;
            // ReSharper disable once UnusedVariable
            Task ignore = _syncService.SyncWithServerAsync(SyncConfigurations.IntervalSyncConfig);
            return true;
        }
        
        private void UpdateCurrentUserStatus()
        {
            // First rather than FirstOrDefault, so a missing or deleted profile throws
            // InvalidOperationException here instead of yielding null.
            var profile = _realm.All<UserProfile>().First(u => u.UserId == Settings.CurrentUserId && u.IsDeleted == false);
            var height = profile.Height;
            Height = height;
            
            // The latest weight is the last one by MeasuermentDate, using the same filter and
            // order as UpdateWeights.
            var weight = _realm.All<Weight>()
                               .Where(u => u.UserId == Settings.CurrentUserId && u.IsDeleted == false)
                               .OrderBy(w => w.MeasuermentDate)
                               .LastOrDefault();

            // With no weight recorded, all three derived values are cleared, which also makes
            // BMIStatus empty.
            if (weight == null)
            {
                CurrentWeight = null;
                WeightMeasurementTime = null;
                BMI = null;
                return;
            }

            // The weight is rounded to two places, and MeasuermentDate is converted to the
            // device's local time for display.
            CurrentWeight = (decimal)Math.Round(weight.Value, 2);
            WeightMeasurementTime = weight.MeasuermentDate.LocalDateTime;
            
            // Height is divided by 100 and then squared; for height 180 and weight 81, the result
            // is 81 / 1.8² = 25.00. When height is zero or less, BMI is not assigned and keeps its
            // previous value.
            if (height > 0)
            {
                double heightAsMeter = (height / 100d);
                BMI = (decimal) Math.Round(weight.Value / Math.Pow(heightAsMeter, 2), 2);
            }
        }

        private void UpdateBloodPressures()
        {
            // ToList copies the query results, so the bound list's membership stays fixed until
            // the next reload; records are sorted oldest first.
            BloodPressures = _realm.All<BloodPressure>()
                                   .Where(b => b.UserId == Settings.CurrentUserId && b.IsDeleted == false)
                                   .OrderBy(b => b.TestDate)
                                   .ToList();
        }

        private void UpdateWeights()
        {
            // Same filter and order as the latest-weight lookup in UpdateCurrentUserStatus, so the
            // last item here is the weight shown as current.
            Weights = _realm.All<Weight>()
                            .Where(w => w.UserId == Settings.CurrentUserId && w.IsDeleted == false)
                            .OrderBy(w => w.MeasuermentDate)
                            .ToList();
        }

        private void UpdateBloodGlucoses()
        {
            List<BloodGlucose> bloodGlucoses = _realm.All<BloodGlucose>()
                                                     .Where(b => b.UserId == Settings.CurrentUserId && b.IsDeleted == false)
                                                     .OrderBy(b => b.TestDate)
                                                     .ToList();
            // The sorted records are wrapped in an ObservableRangeCollection, and the subsets
            // below are filtered from it in the same TestDate order.
            BloodGlucoses = new ObservableRangeCollection<BloodGlucose>(bloodGlucoses);

            // Each subset takes one TestState.Code. A record with any other code appears only in
            // BloodGlucoses. Every subset is replaced on each call and is empty when no record
            // matches.
            BeforeBfBloodGlucoses = BloodGlucoses.Where(b => b.TestState.Code == "101").ToList();
            AfterBfBloodGlucoses = BloodGlucoses.Where(b => b.TestState.Code == "201").ToList();
            BeforeLunchBloodGlucoses = BloodGlucoses.Where(b => b.TestState.Code == "301").ToList();
            AfterLunchBloodGlucoses = BloodGlucoses.Where(b => b.TestState.Code == "401").ToList();
            BeforeDinnerBloodGlucoses = BloodGlucoses.Where(b => b.TestState.Code == "501").ToList();
            AfterDinnerBloodGlucoses = BloodGlucoses.Where(b => b.TestState.Code == "601").ToList();
            OtherBloodGlucoses = BloodGlucoses.Where(b => b.TestState.Code == "701").ToList();
            HbA1cBloodGlucoses = BloodGlucoses.Where(b => b.TestState.Code == "801").ToList();
        }
    }
}
