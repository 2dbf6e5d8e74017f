/*
 * Shows the current user's five newest blood pressure records, with commands to add, edit and
 * delete them. UpdateBloodPressures runs on each navigation to the page and after each delete
 * attempt, filling RecentBloodPressures from the Realm opened in the constructor. Adding and
 * editing open EditBloodPressurePage modally. Editing passes only the record's Id, under
 * "BloodPressureId", rather than the object itself. Deletion flags the record instead of removing
 * it.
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
    public class BloodPressureOverviewPageViewModel : ViewModelBase
    {
        private readonly Realm _realm;

        /// <summary>
        /// Set from the full filtered count, so it tells whether more records exist beyond the five
        /// shown.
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

        private MvvmHelpers.ObservableRangeCollection<BloodPressure> _recentBloodPressures;

        public MvvmHelpers.ObservableRangeCollection<BloodPressure> RecentBloodPressures
        {
            get => _recentBloodPressures;
            set
            {
                if (Equals(RecentBloodPressures, value))
                    return;
                SetProperty(ref _recentBloodPressures, value);
                OnPropertyChanged();
            }
        }
        public BloodPressureOverviewPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService,
            IDeviceService deviceService) : base(navigationService, pageDialogService, deviceService)
        {
            _realm = Realm.GetInstance(App.RealmConfiguration);

            RecentBloodPressures = new MvvmHelpers.ObservableRangeCollection<BloodPressure>();
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            UpdateBloodPressures();
        }

        private void UpdateBloodPressures()
        {
            var bloodPressures = _realm.All<BloodPressure>()
                .Where(b => b.UserId == Settings.CurrentUserId && !b.IsDeleted)
                .OrderByDescending(b => b.TestDate)
                .AsRealmCollection();

            // For example, 12 matching records give true while only 5 are listed; exactly 5
            // records give false.
            IsRecordCountBiggerThanFive = bloodPressures.Count > 5;

            // Cleared before refilling, so records soft-deleted since the last refresh drop out of
            // the list.
            RecentBloodPressures.Clear();

            // Indexes the newest-first Realm collection directly; both the limit of five and the
            // count bound the loop, so 2 records add 2.
            for (int i = 0; i < 5 && i < bloodPressures.Count; i++)
            {
                RecentBloodPressures.Add(bloodPressures[i]);
            }
        }

        private DelegateCommand _navigateToEditBloodPressurePageCommand;

        public DelegateCommand NavigateToEditBloodPressurePageCommand =>
            _navigateToEditBloodPressurePageCommand ?? (_navigateToEditBloodPressurePageCommand = new DelegateCommand(ExecuteNavigateToEditBloodPressurePageCommand));

        private async void ExecuteNavigateToEditBloodPressurePageCommand()
        {
            // Opened modally with no parameters, for entering a new record.
            await _navigationService.NavigateAsync("EditBloodPressurePage", useModalNavigation:true);
        }


        private async void DeleteBloodPressureAsync(BloodPressure selectedBloodPressure)
        {
            var result = await _pageDialogService.DisplayAlertAsync(null, Resources.AreYouSureToDeleteThisRecord, Resources.Yes, Resources.No);
            // Cancelling leaves both the record and the list as they are.
            if (!result)
                return;
            try
            {

                // Setting IsDeleted excludes the record from the next query; ISV is cleared in the
                // same transaction.
                _realm.Write(() =>
                {
                    selectedBloodPressure.IsDeleted = true;
                    selectedBloodPressure.ISV = false;
                });
            }
            catch (Exception e)
            {
                // A failure is logged with the user id and shown in a dialog; the list refresh
                // still follows.
                Crashes.TrackError(e, new Dictionary<string, string>() { { "UserId", Settings.CurrentUserId } });

                await _pageDialogService.DisplayAlertAsync(null, Resources.RemoveFailed, Resources.Ok);
            }

            UpdateBloodPressures();
        }

        private DelegateCommand<BloodPressure> _deleteCommand;

        public DelegateCommand<BloodPressure> DeleteCommand =>
            _deleteCommand ?? (_deleteCommand = new DelegateCommand<BloodPressure>(DeleteBloodPressureAsync));

        private DelegateCommand<BloodPressure> _editCommand;

        public DelegateCommand<BloodPressure> EditCommand =>
            _editCommand ?? (_editCommand = new DelegateCommand<BloodPressure>(OpenModalPageAsync).ObservesCanExecute(()=>IsNotBusy));
        private async void OpenModalPageAsync(BloodPressure bloodPressure)
        {
            // IsBusy turns EditCommand off through ObservesCanExecute until the modal navigation
            // completes; DeleteCommand does not observe it.
            IsBusy = true;
            // Only the Id is placed in the parameters, under the key BloodPressureId, not the
            // record object.
            NavigationParameters parameters = new NavigationParameters { {"BloodPressureId", bloodPressure.Id} };
            await _navigationService.NavigateAsync("EditBloodPressurePage", parameters, useModalNavigation: true);
            IsBusy = false;
        }
    }
}
