/*
 * Loads the current user's weights that are not soft-deleted from Realm, newest measurement first,
 * and shows up to five of them while setting a flag the page binds to when there are more. Each
 * arrival on the page reloads the list, so changes saved on the modal edit page show on return.
 * Delete marks the row in the same Realm instance the list was read from, then reloads, so the
 * visible five stay in step with the store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalviVo.Helpers;
using JalviVo.Models;
using JalviVo.Strings;
using Microsoft.AppCenter.Crashes;
using MvvmHelpers;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Realms;

namespace JalviVo.ViewModels
{
    /// <summary>
    /// Overview of the current user's weights: shows at most the five newest and flags when more
    /// exist.
    /// </summary>
    public class WeightOverviewPageViewModel : ViewModelBase
    {
        /// <summary>
        /// One Realm instance per view model, opened at construction; every query and write in this
        /// class goes through it, so the Weight objects in RecentWeights belong to this instance
        /// and can be changed inside its Write.
        /// </summary>
        private readonly Realm _realm = Realm.GetInstance(App.RealmConfiguration);

        private bool _isRecordCountBiggerThanFive;

        public WeightOverviewPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService,
            IDeviceService deviceService) : base(navigationService, pageDialogService, deviceService)
        {
            RecentWeights = new ObservableRangeCollection<Weight>();

            NavigateToEditWeightPageCommand = new DelegateCommand(ExecuteNavigateToEditWeightPageCommand);
            // Only Edit observes IsNotBusy, so while an edit navigation is awaited a second tap
            // cannot push another modal page; the other two commands stay enabled.
            EditCommand = new DelegateCommand<Weight>(ExecuteEditCommand).ObservesCanExecute(() => IsNotBusy);
            DeleteCommand = new DelegateCommand<Weight>(ExecuteDeleteCommand);
        }

        public ObservableRangeCollection<Weight> RecentWeights { get; }

        public bool IsRecordCountBiggerThanFive
        {
            get => _isRecordCountBiggerThanFive;
            set => SetProperty(ref _isRecordCountBiggerThanFive, value);
        }

        public DelegateCommand NavigateToEditWeightPageCommand { get; }
        public DelegateCommand<Weight> EditCommand { get; }
        public DelegateCommand<Weight> DeleteCommand { get; }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            UpdateWeights();
        }

        private void UpdateWeights()
        {
            // ToList takes one snapshot, so Count and Take below see the same rows.
            var weights = _realm.All<Weight>()
                .Where(w => w.UserId == Settings.CurrentUserId && !w.IsDeleted)
                .OrderByDescending(w => w.MeasuermentDate)
                .ToList();

            // For example, with 7 matching rows this is true and the list shows the 7 newest minus
            // the oldest 2; with exactly 5 it stays false.
            IsRecordCountBiggerThanFive = weights.Count > 5;

            // ReplaceRange swaps the whole contents, so a row deleted since the last load
            // disappears.
            RecentWeights.ReplaceRange(weights.Take(5));
        }

        private async void ExecuteNavigateToEditWeightPageCommand()
        {
            await _navigationService.NavigateAsync("EditWeightPage", useModalNavigation: true);
        }

        /// <summary>
        /// Passes only the Id; the edit page looks the weight up again.
        /// </summary>
        private async void ExecuteEditCommand(Weight weight)
        {
            IsBusy = true;
            var parameters = new NavigationParameters { { "WeightId", weight.Id } };
            await _navigationService.NavigateAsync("EditWeightPage", parameters, useModalNavigation: true);
            IsBusy = false;
        }

        private async void ExecuteDeleteCommand(Weight weight)
        {
            // Returns true only when the user picks the Yes button; any other answer leaves the
            // record untouched.
            var result = await _pageDialogService.DisplayAlertAsync(null, Resources.AreYouSureToDeleteThisRecord,
                Resources.Yes, Resources.No);
            if (!result)
                return;

            try
            {
                // Soft delete: IsDeleted and ISV change together, and the query above skips
                // deleted rows.
                _realm.Write(() =>
                {
                    weight.IsDeleted = true;
                    weight.ISV = false;
                });
            }
            catch (Exception e)
            {
                // Reports the failure with the current user id attached, then tells the user; the
                // reload below still runs and shows the store's actual state.
                Crashes.TrackError(e, new Dictionary<string, string> { { "UserId", Settings.CurrentUserId } });
                await _pageDialogService.DisplayAlertAsync(null, Resources.RemoveFailed, Resources.Ok);
            }

            // Reloads either way, so the sixth weight moves up after a delete.
            UpdateWeights();
        }
    }
}
