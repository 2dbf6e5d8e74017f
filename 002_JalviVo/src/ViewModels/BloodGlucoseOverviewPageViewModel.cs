/*
 * Shows the current user's five newest blood glucose records and lets the user delete one or open
 * one for editing. Each navigation to the page calls UpdateBloodGlucose, which queries the Realm
 * opened in the constructor. A delete attempt also ends with that call, so the list reflects the
 * change. Deletion is soft: the record stays in the database with IsDeleted set, and the query
 * filters it out. Adding and editing both go to DailyBloodGlucosePage, and the record is passed as
 * a parameter only when editing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalviVo.Helpers;
using JalviVo.Models;
using JalviVo.Strings;
using MvvmHelpers;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Realms;
using Microsoft.AppCenter.Crashes;

namespace JalviVo.ViewModels
{
    public class BloodGlucoseOverviewPageViewModel : ViewModelBase
    {
        private readonly Realm _realm;
        private MvvmHelpers.ObservableRangeCollection<BloodGlucose> _recentBloodGlucoses;

        public MvvmHelpers.ObservableRangeCollection<BloodGlucose> RecentBloodGlucoses
        {
            get => _recentBloodGlucoses;
            set
            {
                if (Equals(RecentBloodGlucoses, value))
                    return;
                SetProperty(ref _recentBloodGlucoses, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True when the user has more than five live records, meaning some are not shown in
        /// RecentBloodGlucoses.
        /// </summary>
        private bool _isRecordCountBiggerThanFive;

        public bool IsRecordCountBiggerThanFive
        {
            get => _isRecordCountBiggerThanFive;
            set
            {
                if (_isRecordCountBiggerThanFive == value)
                    return;
                SetProperty(ref _isRecordCountBiggerThanFive, value);
                OnPropertyChanged();
            }
        }

        public BloodGlucoseOverviewPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService,
            IDeviceService deviceService) : base(navigationService, pageDialogService, deviceService)
        {
            // The records placed in RecentBloodGlucoses come from this instance, and
            // DeleteBloodGlucoseAsync writes to them through it.
            _realm = Realm.GetInstance(App.RealmConfiguration);
            RecentBloodGlucoses = new MvvmHelpers.ObservableRangeCollection<BloodGlucose>();
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            UpdateBloodGlucose();
        }

        private DelegateCommand _navigateToEditBloodGlucosePageCommand;

        public DelegateCommand NavigateToEditBloodGlucosePageCommand =>
            _navigateToEditBloodGlucosePageCommand ?? (_navigateToEditBloodGlucosePageCommand = new DelegateCommand(ExecuteNavigateToEditBloodGlucosePageCommand));

        private async void ExecuteNavigateToEditBloodGlucosePageCommand()
        {
            await _navigationService.NavigateAsync("DailyBloodGlucosePage", useModalNavigation: false);
        }


        private async void DeleteBloodGlucoseAsync(BloodGlucose selectedBloodGlucose)
        {
            var result = await _pageDialogService.DisplayAlertAsync(null, Resources.AreYouSureToDeleteThisRecord, Resources.Yes, Resources.No);
            // Choosing No leaves the record untouched and skips the list refresh.
            if (!result)
                return;
            try
            {
                // Both flags change inside one Realm write transaction; ISV is cleared along with
                // setting IsDeleted.
                _realm.Write(() =>
                {
                    selectedBloodGlucose.IsDeleted = true;
                    selectedBloodGlucose.ISV = false;
                });
            }
            catch(Exception e)
            {
                // A failed write is reported to App Center with the current user id and then shown
                // to the user in a dialog; the method still goes on to refresh the list.
                Crashes.TrackError(e, new Dictionary<string, string>() { { "UserId", Settings.CurrentUserId } });

                await _pageDialogService.DisplayAlertAsync(null, Resources.RemoveFailed, Resources.Ok);
            }

            UpdateBloodGlucose();
        }

        private DelegateCommand<BloodGlucose> _deleteCommand;

        public DelegateCommand<BloodGlucose> DeleteCommand =>
            _deleteCommand ?? (_deleteCommand = new DelegateCommand<BloodGlucose>(DeleteBloodGlucoseAsync));
        
        DelegateCommand<BloodGlucose> _editBloodGlucoseCommand;

        public DelegateCommand<BloodGlucose> EditBloodGlucoseCommand =>
            _editBloodGlucoseCommand ?? (_editBloodGlucoseCommand = new DelegateCommand<BloodGlucose>(NavigateToEditBloodGlucosePageAsync).ObservesCanExecute(() => IsNotBusy));

        private async void NavigateToEditBloodGlucosePageAsync(BloodGlucose bloodGlucose)
        {
            // IsBusy turns EditBloodGlucoseCommand off through ObservesCanExecute until the
            // navigation completes, so a second tap during navigation does nothing.
            IsBusy = true;
            NavigationParameters parameters = new NavigationParameters {{"BloodGlucose", bloodGlucose}};
            await _navigationService.NavigateAsync("DailyBloodGlucosePage", parameters);
            IsBusy = false;
        }

        public void UpdateBloodGlucose()
        {
            var bloodGlucoses = _realm.All<BloodGlucose>()
                .Where(b => b.UserId==Settings.CurrentUserId && !b.IsDeleted)
                .OrderByDescending(b => b.TestDate)
                .AsRealmCollection();

            // Counted over all matching records before the list is cut to five: 7 records give
            // true, exactly 5 give false.
            IsRecordCountBiggerThanFive = bloodGlucoses.Count > 5;

            RecentBloodGlucoses.Clear();

            // Takes at most the first five of the newest-first results; with 3 records the loop
            // stops at i = 3, and with none it adds nothing.
            for (int i = 0; i < 5 && i < bloodGlucoses.Count; i++)
            {
                RecentBloodGlucoses.Add(bloodGlucoses[i]);
            }
        }
    }
}
