/*
 * Computes blood glucose statistics from the local Realm database for a chosen time range and meal
 * setting, and shares the visible chart as an HTML page stored on a server. A change to the range
 * index or the meal flag re-runs UpdateChartsData, which fills both tabs: per-state averages, the
 * overall average, the record count and the chart maximum for one tab, and per-state low, normal
 * and high fractions plus overall percentages for the other. Setting a new chart maximum, or
 * changing the meal flag, resizes the background bands from the first user profile's limits.
 * Sharing takes an image from a stream delegate assigned through a public property, puts it and
 * the current figures into a packaged HTML template for the selected tab, posts the
 * gzip-compressed page and passes the returned address to the platform share sheet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Flurl.Http;
using JalviVo.Helpers;
using JalviVo.Models;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Realms;
using Xamarin.Essentials;

namespace JalviVo.ViewModels
{
    public class BloodGlucoseChartPageViewModel : ViewModelBase
    {
        /// <summary>
        /// One Realm instance is opened in the constructor and used for every query this view model
        /// makes.
        /// </summary>
        private readonly Realm _realm;

        private int _selectedTabIndex;
        private int _selectedRangeIndex = 3;//on default, 7 day range
        private double _averageBloodGlucose;
        private int _averageRowCount;
        private IList<AverageChartInfo> _averageInfos;
        private IList<StateChartInfo> _lowStateInfos;
        private IList<StateChartInfo> _normalStateInfos;
        private IList<StateChartInfo> _highStateInfos;
        /// <summary>
        /// The four band fields describe the chart background on the value axis: the low band runs
        /// from 0 up to LowLength, the high band starts at HighStart and is HighLength tall, and
        /// the middle band fills the gap between them.
        /// </summary>
        private double _lowLength;
        private double _highStart;
        private double _highLength;
        private double _middleLength;
        /// <summary>
        /// Set to the highest loaded reading plus 10, or to 0 when no readings match.
        /// </summary>
        private double _maximumChartValue;
        private bool _selectedFoodState;
        private double _overalLowStatePercent;
        private double _overalNormalStatePercent;
        private double _overalHighStatePercent;
        /// <summary>
        /// Supplies the image bytes of the chart on screen for sharing; while it is null, the share
        /// command does nothing.
        /// </summary>
        private Func<Stream> _getCurrentlyVisibleChartStream;
        private DelegateCommand _shareChartCommand;

        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                if (_selectedTabIndex == value)
                    return;

                _selectedTabIndex = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Index 0 to 4 maps to 90, 30, 14 and 7 days and then the whole history, in that order;
        /// see UpdateChartsData.
        /// </summary>
        public int SelectedRangeIndex
        {
            get => _selectedRangeIndex;
            set
            {
                if (_selectedRangeIndex == value)
                    return;

                // The data is reloaded before the change is announced, so bound views see the new
                // statistics together with the new index.
                _selectedRangeIndex = value;
                OnSelectedRangeIndexChanged();
                OnPropertyChanged();
            }
        }

        public double AverageBloodGlucose
        {
            get => _averageBloodGlucose;
            set
            {
                if (_averageBloodGlucose == value)
                    return;

                _averageBloodGlucose = value;
                OnPropertyChanged();
            }
        }

        public int AverageRowCount
        {
            get => _averageRowCount;
            set
            {
                if (_averageRowCount == value)
                    return;

                _averageRowCount = value;
                OnPropertyChanged();
            }
        }

        public IList<AverageChartInfo> AverageInfos
        {
            get => _averageInfos;
            set
            {
                // Lists are compared by reference, so every newly built list is treated as a
                // change and raises a notification, even when its contents match the old list.
                if (Equals(AverageInfos, value))
                    return;

                _averageInfos = value;
                OnPropertyChanged();
            }
        }

        public IList<StateChartInfo> LowStateInfos
        {
            get => _lowStateInfos;
            set
            {
                if (Equals(LowStateInfos, value))
                    return;

                _lowStateInfos = value;
                OnPropertyChanged();
            }
        }

        public IList<StateChartInfo> NormalStateInfos
        {
            get => _normalStateInfos;
            set
            {
                if (Equals(NormalStateInfos, value))
                    return;

                _normalStateInfos = value;
                OnPropertyChanged();
            }
        }

        public IList<StateChartInfo> HighStateInfos
        {
            get => _highStateInfos;
            set
            {
                if (Equals(HighStateInfos, value))
                    return;

                _highStateInfos = value;
                OnPropertyChanged();
            }
        }

        public double LowLength
        {
            get => _lowLength;
            set
            {
                if (_lowLength == value)
                    return;

                _lowLength = value;
                OnPropertyChanged();
            }
        }

        public double HighStart
        {
            get => _highStart;
            set
            {
                if (_highStart == value)
                    return;

                _highStart = value;
                OnPropertyChanged();
            }
        }

        public double HighLength
        {
            get => _highLength;
            set
            {
                if (_highLength == value)
                    return;

                _highLength = value;
                OnPropertyChanged();
            }
        }

        public double MiddleLength
        {
            get => _middleLength;
            set
            {
                if (_middleLength == value)
                    return;

                _middleLength = value;
                OnPropertyChanged();
            }
        }

        public double MaximumChartValue
        {
            get => _maximumChartValue;
            set
            {
                if (_maximumChartValue == value)
                    return;

                _maximumChartValue = value;
                // The bands are recalculated only when the maximum actually changes, because the
                // guard above returns early on an equal value.
                OnMaximumChartValueChanged();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// False selects the before-meal state codes and limits, and true selects the after-meal
        /// ones.
        /// </summary>
        public bool SelectedFoodState
        {
            get => _selectedFoodState;
            set
            {
                if (_selectedFoodState == value)
                    return;

                _selectedFoodState = value;
                OnSelectedFoodStateChanged();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The three overall percents run from 0 to 100 with one decimal, while the per-state
        /// StateChartInfo values are fractions from 0 to 1.
        /// </summary>
        public double OveralLowStatePercent
        {
            get => _overalLowStatePercent;
            set
            {
                if (_overalLowStatePercent == value)
                    return;

                _overalLowStatePercent = value;
                OnPropertyChanged();
            }
        }

        public double OveralNormalStatePercent
        {
            get => _overalNormalStatePercent;
            set
            {
                if (_overalNormalStatePercent == value)
                    return;

                _overalNormalStatePercent = value;
                OnPropertyChanged();
            }
        }

        public double OveralHighStatePercent
        {
            get => _overalHighStatePercent;
            set
            {
                if (_overalHighStatePercent == value)
                    return;

                _overalHighStatePercent = value;
                OnPropertyChanged();
            }
        }

        public Func<Stream> GetCurrentlyVisibleChartStream
        {
            get => _getCurrentlyVisibleChartStream;
            set
            {
                if (Equals(GetCurrentlyVisibleChartStream, value))
                    return;

                _getCurrentlyVisibleChartStream = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand ShareChartCommand
        {
            get => _shareChartCommand;
            set
            {
                if (Equals(_shareChartCommand, value))
                    return;

                _shareChartCommand = value;
                OnPropertyChanged();
            }
        }

        public BloodGlucoseChartPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IDeviceService deviceService)
            : base(navigationService, pageDialogService, deviceService)
        {
            // The instance comes from the app-wide configuration and is kept for the life of this
            // view model.
            _realm = Realm.GetInstance(App.RealmConfiguration);

            ShareChartCommand = new DelegateCommand(ShareChartAsync);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Loads the selected range: 7 days on the first arrival, the user's choice on a return.
            UpdateChartsData();
        }

        /// <summary>
        /// Builds the average tab's data: the overall average, the record count and the chart
        /// maximum, plus one average per test state. A pastDays value of 0 means no date limit at
        /// all.
        /// </summary>
        private void LoadAverageInformation(int pastDays, bool afterMeal)
        {
            // The window covers whole calendar days from midnight pastDays ago up to midnight
            // tomorrow. With pastDays 7 it spans today and the seven days before it, eight
            // calendar days in total.
            var xDaysAgo = DateTime.Today.Subtract(TimeSpan.FromDays(pastDays));
            var tomorrow = DateTime.Today.AddDays(1);
            List<TestState> states;
            // Each branch picks four state codes, and code 701 appears in both sets, so its
            // readings count toward the average whichever meal setting is chosen.
            if (afterMeal)
                states =
                    _realm.All<TestState>()
                        .Where(state => !state.IsDeleted && (state.Code == "201"
                                                             || state.Code == "401"
                                                             || state.Code == "601"
                                                             || state.Code == "701"))
                        .OrderBy(state => state.SortOrder)
                        .ToList();
            else
                states =
                    _realm.All<TestState>()
                        .Where(state => !state.IsDeleted && (state.Code == "101"
                                                             || state.Code == "301"
                                                             || state.Code == "501"
                                                             || state.Code == "701"))
                        .OrderBy(state => state.SortOrder)
                        .ToList();

            // The states were materialised first so that their ids can filter the readings in
            // memory below, after the Realm query has been turned into a list.
            var stateIds = states.Select(x => x.Id).ToList();
            var tests = pastDays == 0
                ? _realm.All<BloodGlucose>().Where(test => !test.IsDeleted).ToList().Where(test => stateIds.Contains(test.TestStateId)).ToList()
                : _realm.All<BloodGlucose>().Where(test => !test.IsDeleted && test.TestDate >= xDaysAgo && test.TestDate < tomorrow).ToList().Where(test => stateIds.Contains(test.TestStateId)).ToList();
            // Only the overall average is rounded, to two decimals. For example, readings of 90,
            // 150 and 210 give 150, and the per-state averages below stay unrounded.
            AverageBloodGlucose = tests.Count > 0 ? Math.Round(tests.Average(x => x.Value), 2) : 0;
            AverageRowCount = tests.Count;
            // With the readings above, the maximum becomes 220. Because the setter calls
            // SetChartBackgroundValues whenever the value changes, this line also resizes the
            // background bands.
            MaximumChartValue = tests.Count > 0 ? tests.Max(x => x.Value) + 10 : 0;
            var averageInfos = new List<AverageChartInfo>();
            foreach (var state in states)
            {
                // Every selected state gets an entry, with 0 when it has no readings, so the chart
                // always shows the same categories in SortOrder.
                averageInfos.Add(new AverageChartInfo { TestState = state.Name, Average = tests.Any(test => test.TestStateId == state.Id) ? tests.Where(test => test.TestStateId == state.Id).Average(x => x.Value) : 0 });
            }
            AverageInfos = averageInfos;
        }

        /// <summary>
        /// Builds the state tab's data from six state codes, leaving out 701. Each reading is
        /// judged against the limits stored on that reading itself, not against the user profile.
        /// Codes 101, 301 and 501 use the before-meal limits and the other three use the after-meal
        /// limits.
        /// </summary>
        private void LoadStateChartInformation(int pastDays)
        {
            var xDaysAgo = DateTime.Today.Subtract(TimeSpan.FromDays(pastDays));
            var tomorrow = DateTime.Today.AddDays(1);

            var states =
                _realm.All<TestState>()
                    .Where(state => !state.IsDeleted
                                    && (state.Code == "101"
                                        || state.Code == "201"
                                        || state.Code == "301"
                                        || state.Code == "401"
                                        || state.Code == "501"
                                        || state.Code == "601"))
                    .OrderBy(state => state.SortOrder)
                    .ToList();

            var stateIds = states.Select(x => x.Id).ToList();
            var tests = pastDays == 0
                ? _realm.All<BloodGlucose>().Where(test => !test.IsDeleted).ToList().Where(test => stateIds.Contains(test.TestStateId)).ToList()
                : _realm.All<BloodGlucose>().Where(test => !test.IsDeleted && test.TestDate >= xDaysAgo && test.TestDate < tomorrow).ToList().Where(test => stateIds.Contains(test.TestStateId)).ToList();


            var normalStateInfos = new List<StateChartInfo>();
            var lowStateInfos = new List<StateChartInfo>();
            var highStateInfos = new List<StateChartInfo>();
            foreach (var state in states)
            {
                var normalInfo = new StateChartInfo { TestState = state.Name };
                var lowInfo = new StateChartInfo { TestState = state.Name };
                var highInfo = new StateChartInfo { TestState = state.Name };

                // This check keeps the divisions below from dividing by zero. A state without
                // readings gets three entries of 0, so the low, normal and high lists stay the
                // same length and order as the states.
                if (tests.Any(test => test.TestStateId == state.Id))
                {
                    var countStateTests = tests.Count(test => test.TestStateId == state.Id);
                    if (state.Code == "101" ||
                        state.Code == "301" ||
                        state.Code == "501")
                    {
                        var countInNormalState = tests.Count(test => test.TestStateId == state.Id && test.Value >= test.MinimumBeforeMeal && test.Value <= test.MaximumBeforeMeal);
                        var countInHighState = tests.Count(test => test.TestStateId == state.Id && test.Value > test.MaximumBeforeMeal);
                        var countInLowState = tests.Count(test => test.TestStateId == state.Id && test.Value < test.MinimumBeforeMeal);
                        // Each value is a fraction of this state's readings. For example, 4
                        // readings with 1 low, 2 normal and 1 high give 0.25, 0.5 and 0.25.
                        normalInfo.Value = (double)countInNormalState / countStateTests;
                        highInfo.Value = (double)countInHighState / countStateTests;
                        lowInfo.Value = (double)countInLowState / countStateTests;
                    }
                    else
                    {
                        var countInNormalState = tests.Count(test => test.TestStateId == state.Id && test.Value >= test.MinimumAfterMeal && test.Value <= test.MaximumAfterMeal);
                        var countInHighState = tests.Count(test => test.TestStateId == state.Id && test.Value > test.MaximumAfterMeal);
                        var countInLowState = tests.Count(test => test.TestStateId == state.Id && test.Value < test.MinimumAfterMeal);
                        normalInfo.Value = (double)countInNormalState / countStateTests;
                        highInfo.Value = (double)countInHighState / countStateTests;
                        lowInfo.Value = (double)countInLowState / countStateTests;
                    }
                }
                else
                {
                    lowInfo.Value = 0;
                    highInfo.Value = 0;
                    normalInfo.Value = 0;
                }

                normalStateInfos.Add(normalInfo);
                lowStateInfos.Add(lowInfo);
                highStateInfos.Add(highInfo);
            }

            // The overall counts go through every reading once, across all six states. Whenever a
            // reading's minimum is not above its maximum, exactly one of the three tests matches,
            // so the three counts add up to tests.Count.
            var overalNormalCount = 0;
            var overalLowCount = 0;
            var overalHighCount = 0;
            foreach (var test in tests)
            {
                // This reads the code through the reading's TestState relation. Since the readings
                // were already filtered to the six codes, the else branch covers 201, 401 and 601.
                if (test.TestState.Code == "101" ||
                    test.TestState.Code == "301" ||
                    test.TestState.Code == "501")
                {
                    if (test.Value < test.MinimumBeforeMeal)
                        overalLowCount++;
                    if (test.Value > test.MaximumBeforeMeal)
                        overalHighCount++;
                    if (test.Value >= test.MinimumBeforeMeal && test.Value <= test.MaximumBeforeMeal)
                        overalNormalCount++;
                }
                else
                {
                    if (test.Value < test.MinimumAfterMeal)
                        overalLowCount++;
                    if (test.Value > test.MaximumAfterMeal)
                        overalHighCount++;
                    if (test.Value >= test.MinimumAfterMeal && test.Value <= test.MaximumAfterMeal)
                        overalNormalCount++;
                }
            }

            // The empty case is handled first so that no division by zero occurs; all three
            // percents are then 0.
            if (tests.Count == 0)
            {
                OveralHighStatePercent = OveralNormalStatePercent = OveralLowStatePercent = 0;
            }
            else
            {
                // For example, 3 high readings out of 8 give 37.5. Each percent is rounded on its
                // own, so the three may not add up to exactly 100.
                OveralHighStatePercent = Math.Round((double)overalHighCount / tests.Count * 100, 1);
                OveralLowStatePercent = Math.Round((double)overalLowCount / tests.Count * 100, 1);
                OveralNormalStatePercent = Math.Round((double)overalNormalCount / tests.Count * 100, 1);
            }

            // The lists are assigned only after all three are fully built, so no bound chart ever
            // sees a half-filled list.
            LowStateInfos = lowStateInfos;
            NormalStateInfos = normalStateInfos;
            HighStateInfos = highStateInfos;
        }

        /// <summary>
        /// Sizes the background bands from the meal-specific limits of the user profile, using the
        /// current MaximumChartValue as the top of the chart.
        /// </summary>
        private void SetChartBackgroundValues()
        {
            // Only the first profile record is used. If there is none, the band properties keep
            // their earlier values.
            var userProfile = _realm.All<UserProfile>().FirstOrDefault();
            if (userProfile != null)
            {
                if (SelectedFoodState)
                {
                    LowLength = userProfile.MinimumAfterMeal;
                    HighStart = userProfile.MaximumAfterMeal;
                }
                else
                {
                    LowLength = userProfile.MinimumBeforeMeal;
                    HighStart = userProfile.MaximumBeforeMeal;
                }

                // For example, with limits of 70 and 130 and a maximum of 220, LowLength is 70,
                // HighStart is 130, HighLength is 90 and MiddleLength is 60. With a maximum of 120
                // instead, HighLength is -10 and MiddleLength becomes 50.
                HighLength = MaximumChartValue - HighStart;
                // When the data peak stays at or under the high limit, the high band is zero or
                // negative and the middle band runs up to the chart top.
                MiddleLength = HighLength > 0 ? HighStart - LowLength : MaximumChartValue - LowLength;
            }
        }

        public void OnSelectedFoodStateChanged()
        {
            UpdateChartsData();
            // The bands follow the meal's limits even when the maximum stays the same.
            SetChartBackgroundValues();
        }

        /// <summary>
        /// Called from the MaximumChartValue setter, so the background is redrawn every time a data
        /// load changes the peak.
        /// </summary>
        public void OnMaximumChartValueChanged()
        {
            SetChartBackgroundValues();
        }

        public void OnSelectedRangeIndexChanged()
        {
            UpdateChartsData();
        }

        /// <summary>
        /// Both tabs are always reloaded together, so the average and state views stay on the same
        /// range. An index outside 0 to 4 loads nothing and leaves the old data in place.
        /// </summary>
        private void UpdateChartsData()
        {
            switch (SelectedRangeIndex)
            {
                case 0:
                    LoadAverageInformation(90, SelectedFoodState);
                    LoadStateChartInformation(90);
                    break;
                case 1:
                    LoadAverageInformation(30, SelectedFoodState);
                    LoadStateChartInformation(30);
                    break;
                case 2:
                    LoadAverageInformation(14, SelectedFoodState);
                    LoadStateChartInformation(14);
                    break;
                case 3:
                    LoadAverageInformation(7, SelectedFoodState);
                    LoadStateChartInformation(7);
                    break;
                case 4:
                    LoadAverageInformation(0, SelectedFoodState);
                    LoadStateChartInformation(0);
                    break;
            }
        }

        /// <summary>
        /// The method is async void and is run by ShareChartCommand. The finally block clears
        /// IsBusy on every exit, including the early returns and any exception that escapes.
        /// </summary>
        private async void ShareChartAsync()
        {
            try
            {
                IsBusy = true;

                if (GetCurrentlyVisibleChartStream != null)
                {
                    byte[] bitmapData;
                    // The delegate is called anew for each share, and both the stream and the
                    // reader are disposed once the bytes have been read.
                    using (var stream = GetCurrentlyVisibleChartStream.Invoke())
                    using (var reader = new BinaryReader(stream))
                    {
                        // The stream is rewound first so that all of it is read, even when the
                        // chart stream's position is not at the start. Its length is cast to int,
                        // so the image has to fit in a single byte array.
                        reader.BaseStream.Position = 0L;
                        bitmapData = reader.ReadBytes((int)stream.Length);
                    }

                    var imageBase64 = Convert.ToBase64String(bitmapData);
                    var htmlText = string.Empty;
                    // Tab 0 shares the average template and tab 1 the state template. Any other
                    // tab index returns without uploading anything.
                    if (SelectedTabIndex == 0)
                    {
                        htmlText = await GenerateAverageHTMLStringAsync(imageBase64);
                    }
                    else if (SelectedTabIndex == 1)
                    {
                        htmlText = await GenerateStateHTMLStringAsync(imageBase64);
                    }
                    else
                    {
                        return;
                    }

                    // The whole HTML, with the base64 image inside it, is sent in one request, so
                    // the upload grows with the image size.
                    var fileUri = await SaveHtmlToServerAsync(htmlText);

                    //if there a problem, fileUri will be null
                    if (fileUri is null)
                    {
                        await _pageDialogService.DisplayAlertAsync(null, "این سرویس در حال حاضر در دسترس نمی باشد، لطفا مجددا تلاش کنید", "تایید");
                        IsBusy = false;
                        return;
                    }

                    // Only the server address is shared, not the image or the HTML itself.
                    await Share.RequestAsync(new ShareTextRequest
                    {
                        Uri = fileUri,
                        Subject = "نمودار قند خون",
                        Title = "نمودار قند خون"
                    });
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Reads the packaged state template and replaces its placeholder tokens with the current
        /// range and the overall percentages.
        /// </summary>
        private async Task<string> GenerateStateHTMLStringAsync(string base64Image)
        {
            string htmlText;

            using (var stream = await FileSystem.OpenAppPackageFileAsync("StateBloodGlucoseChartSharing.html"))
            {
                using (var reader = new StreamReader(stream))
                {
                    htmlText = await reader.ReadToEndAsync();
                }
            }

            //start processing 
            htmlText = htmlText.Replace("%allTimeRangeClass%", SelectedRangeIndex == 4
                ? "activeTimeRange"
                : string.Empty);
            // Exactly one of the five range tokens receives the activeTimeRange class, matching
            // the SelectedRangeIndex mapping used in UpdateChartsData; the other four are replaced
            // with an empty string.
            htmlText = htmlText.Replace("%7DayTimeRangeClass%", SelectedRangeIndex == 3
                ? "activeTimeRange"
                : string.Empty);
            htmlText = htmlText.Replace("%14DayTimeRangeClass%", SelectedRangeIndex == 2
                ? "activeTimeRange"
                : string.Empty);
            htmlText = htmlText.Replace("%30DayTimeRangeClass%", SelectedRangeIndex == 1
                ? "activeTimeRange"
                : string.Empty);
            htmlText = htmlText.Replace("%90DayTimeRangeClass%", SelectedRangeIndex == 0
                ? "activeTimeRange"
                : string.Empty);

            // The numbers are formatted with double.ToString, so the current culture decides the
            // decimal separator written into the page.
            htmlText = htmlText.Replace("%HighPercent%", OveralHighStatePercent.ToString());
            htmlText = htmlText.Replace("%NormalPercent%", OveralNormalStatePercent.ToString());
            htmlText = htmlText.Replace("%LowPercent%", OveralLowStatePercent.ToString());
            htmlText = htmlText.Replace("%ChartImage%", base64Image);
            return htmlText;
        }

        /// <summary>
        /// Works like GenerateStateHTMLStringAsync but uses the average template, filling in the
        /// meal label, the average and the record count instead of the percentages.
        /// </summary>
        private async Task<string> GenerateAverageHTMLStringAsync(string base64Image)
        {
            string htmlText;

            using (var stream = await FileSystem.OpenAppPackageFileAsync("AverageBloodGlucoseChartSharing.html"))
            {
                using (var reader = new StreamReader(stream))
                {
                    htmlText = await reader.ReadToEndAsync();
                }
            }

            //start processing 
            htmlText = htmlText.Replace("%allTimeRangeClass%", SelectedRangeIndex == 4
                ? "activeTimeRange"
                : string.Empty);
            htmlText = htmlText.Replace("%7DayTimeRangeClass%", SelectedRangeIndex == 3
                ? "activeTimeRange"
                : string.Empty);
            htmlText = htmlText.Replace("%14DayTimeRangeClass%", SelectedRangeIndex == 2
                ? "activeTimeRange"
                : string.Empty);
            htmlText = htmlText.Replace("%30DayTimeRangeClass%", SelectedRangeIndex == 1
                ? "activeTimeRange"
                : string.Empty);
            htmlText = htmlText.Replace("%90DayTimeRangeClass%", SelectedRangeIndex == 0
                ? "activeTimeRange"
                : string.Empty);

            htmlText = htmlText.Replace("%meal%", SelectedFoodState ? "بعد از غذا" : "قبل از غذا");
            // This is the value already rounded to two decimals in LoadAverageInformation,
            // formatted with the current culture.
            htmlText = htmlText.Replace("%Average%", AverageBloodGlucose.ToString());
            htmlText = htmlText.Replace("%RecordsCount%", AverageRowCount.ToString());
            htmlText = htmlText.Replace("%ChartImage%", base64Image);

            return htmlText;
        }

        /// <summary>
        /// Uploads the page and returns the full public address of the stored file, or null when
        /// the HTTP call fails.
        /// </summary>
        private async Task<string> SaveHtmlToServerAsync(string html)
        {
            // The HTML is sent as a base64 string of gzip data inside a JSON object with a single
            // htmlContent field.
            var requestBody = new { htmlContent = CompressString(html) };
            string fileUri;
            try
            {
                // The request is authorised with the current user's bearer token, and the response
                // body is read as a plain string.
                fileUri = await $"{AppConstants.SaveHtmlUri}"
                    .WithOAuthBearerToken(Settings.CurrentUserToken)
                    .PostJsonAsync(requestBody)
                    .ReceiveString();
            }
            catch (FlurlHttpException exp)
            {
                // Details are logged only when a response came back; in that case the user id and
                // both bodies are attached. Without a response, the method still returns null
                // without logging. Exceptions of other types are not caught here.
                if (exp.Call.Completed)
                    Crashes.TrackError(exp, new Dictionary<string, string>
                    {
                        { "UserId", Settings.CurrentUserId },
                        { "RequestBody", exp.Call.RequestBody },
                        { "ResponseBody", await exp.Call.Response.Content.ReadAsStringAsync() },
                    });

                return null;
            }

            // The first two characters and the last character of the response are dropped. For
            // example, a 12-character response keeps its characters at index 2 through 10.
            var extractedFileUri = fileUri.Substring(2, fileUri.Length - 3);
            // The trimmed path is appended directly to the server base address.
            return $"{AppConstants.ServerBaseUri}{extractedFileUri}";
        }

        /// <summary>
        /// Produces base64 text of the gzip-compressed UTF-8 bytes of the input.
        /// </summary>
        private string CompressString(string html)
        {
            var buffer = Encoding.UTF8.GetBytes(html);

            using (var memoryStrem = new MemoryStream())
            {
                // The gzip stream has to be disposed before ToArray is read, because disposing it
                // writes the last compressed block and the gzip footer into the memory stream.
                using (var gzipStream = new System.IO.Compression.GZipStream(memoryStrem,
                    System.IO.Compression.CompressionMode.Compress))
                {
                    gzipStream.Write(buffer, 0, buffer.Length);
                }

                // MemoryStream.ToArray still returns the written bytes after the gzip stream has
                // closed it.
                return Convert.ToBase64String(memoryStrem.ToArray());
            }
        }
    }
}
