/*
 * Shows one day's blood glucose readings from the local Realm database as one row for each
 * non-deleted test state, in SortOrder. A state with no reading that day gets a placeholder row
 * with Value -1. TestDate picks the day, and SelectedDateChangedCommand, OnNavigatedTo and
 * deletion rebuild the list. Editing opens a modal page with the reading's id, the day and its
 * test state id. Deleting soft-deletes the stored reading after the user confirms. When navigation
 * brings a BloodGlucose parameter, the page moves to that reading's day or rebuilds the list, then
 * opens that reading for editing.
 */
using JalviVo.Helpers;
using JalviVo.Models;
using JalviVo.Strings;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Realms;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace JalviVo.ViewModels
{
    public class DailyBloodGlucosePageViewModel : ViewModelBase
    {
        readonly Realm _realm;
        public DailyBloodGlucosePageViewModel
            (
                INavigationService navigationService,
                IPageDialogService pageDialogService,
                IDeviceService deviceService
            )
            : base(navigationService, pageDialogService, deviceService)
        {
            // Realm instances are tied to the thread that opened them, so every query and write in
            // this class uses this one instance on that thread.
            _realm = Realm.GetInstance(App.RealmConfiguration);

            SelectedDateChangedCommand = new DelegateCommand(SelectedDateChanged);

            // ObservesProperty re-evaluates the can-execute lambda when IsBusy changes, so editing
            // is blocked while a navigation is in progress.
            EditBloodGlucoseCommand = new DelegateCommand<BloodGlucose>(EditBloodGlucoseAsync, (BloodGlucose selectedBloodGlucose) => IsNotBusy)
                .ObservesProperty(() => IsBusy);

            DeleteBloodGlucoseCommand = new DelegateCommand<BloodGlucose>(DeleteBloodGlucoseAsync);
        }

        private async void DeleteBloodGlucoseAsync(BloodGlucose selectedBloodGlucose)
        {
            if (await _pageDialogService.DisplayAlertAsync(Resources.Warning, Resources.AreYouSureToDeleteThisRecord, Resources.Yes, Resources.No))
            {
                // Realm changes must happen inside a write transaction; the record is kept with
                // IsDeleted set and ISV cleared, and the rebuild then shows a placeholder for its
                // state.
                _realm.Write(() =>
                {
                    selectedBloodGlucose.IsDeleted = true;
                    selectedBloodGlucose.ISV = false;
                });

                UpdateBloodGlucoseList();
            }
        }

        private void UpdateBloodGlucoseList()
        {
            // The day is the half-open range from midnight up to the next midnight: a reading at
            // 23:59 is included, and one at the next midnight is not.
            var currentDay = TestDate.Date;
            var nextDay = TestDate.Date + TimeSpan.FromDays(1);

            var testStates = _realm.All<TestState>()
                .Where(t => !t.IsDeleted)
                .OrderBy(t => t.SortOrder)
                .ToList();

            var tests = _realm.All<BloodGlucose>()
                .Where(b => b.TestDate >= currentDay
                           && b.TestDate < nextDay
                           && b.UserId == Settings.CurrentUserId
                           && !b.IsDeleted)
                .ToList();

            BloodGlucoseTests = new ObservableCollection<BloodGlucose>();

            foreach (var state in testStates)
            {
                // If several readings share a state on that day, only the first one returned is
                // shown.
                if (tests.Any(b => b.TestState.Id == state.Id))
                {
                    BloodGlucoseTests.Add(tests.First(b => b.TestState.Id == state.Id));
                    continue;
                }

                // The placeholder is not added to Realm; Value -1 marks it as having no reading,
                // and it keeps the default Id.
                var blood = new BloodGlucose()
                {
                    TestState = state,
                    UserId = Settings.CurrentUserId,
                    Value = -1
                };

                BloodGlucoseTests.Add(blood);
            }
        }

        private async void EditBloodGlucoseAsync(BloodGlucose selectedBloodGlucose)
        {
            IsBusy = true;
            var parameters = new NavigationParameters
            {
                { "TestId", selectedBloodGlucose.Id },
                { "TestDate", TestDate },
                { "TestStateId", selectedBloodGlucose.TestState.Id },
            };

            // Readings whose test state code is "801" are edited on EditHbA1cPage; all others go
            // to EditBloodGlucosePage.
            if (selectedBloodGlucose.TestState.Code == "801")
            {
                await _navigationService.NavigateAsync("EditHbA1cPage", parameters, useModalNavigation: true);
            }
            else
            {
                await _navigationService.NavigateAsync("EditBloodGlucosePage", parameters, useModalNavigation: true);
            }
            IsBusy = false;
        }

        private void SelectedDateChanged()
        {
            UpdateBloodGlucoseList();
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            if (parameters.ContainsKey("BloodGlucose"))
            {
                var blood = (BloodGlucose)parameters["BloodGlucose"];
                // The TestDate setter does not rebuild the list itself, so the rebuild runs here
                // only when the day is unchanged; LocalDateTime converts the reading's offset time
                // to device time.
                if (TestDate.Date != blood.TestDate.Date)
                {
                    TestDate = blood.TestDate.LocalDateTime;
                }
                else
                {
                    UpdateBloodGlucoseList();
                }

                // Not awaited (async void), so the edit page opens after the list has already been
                // set up for that day.
                EditBloodGlucoseAsync(blood);
            }
            else
            {
                UpdateBloodGlucoseList();
            }
        }

        DateTime _testDate = DateTime.Today;
        public DateTime TestDate
        {
            get { return _testDate; }
            set
            {
                // DateTime.Equals compares ticks only and ignores Kind.
                if (DateTime.Equals(_testDate, value))
                    return;
                SetProperty(ref _testDate, value);
                OnPropertyChanged();
            }
        }

        ObservableCollection<BloodGlucose> _BloodGlucoseTests;
        public ObservableCollection<BloodGlucose> BloodGlucoseTests
        {
            get => _BloodGlucoseTests;
            set
            {
                if (Equals(BloodGlucoseTests, value)) return;
                SetProperty(ref _BloodGlucoseTests, value);
                OnPropertyChanged();
            }
        }

        public DelegateCommand<BloodGlucose> EditBloodGlucoseCommand { get; }

        public DelegateCommand<BloodGlucose> DeleteBloodGlucoseCommand { get; }

        public DelegateCommand SelectedDateChangedCommand { get; }
    }
}
