/*
 * Lists every weight of the current user that is not soft-deleted, newest measurement first, and
 * routes taps to the modal edit page, used both for adding (no parameters) and for editing (a
 * WeightId), or to the chart page. The list is refilled from Realm on each arrival, while a delete
 * only marks the Realm row and then drops the same object from the bound collection without
 * querying again. All four commands observe IsNotBusy, so while one navigation is being awaited
 * the others are disabled.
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
    /// Lists the current user's weights that are not soft-deleted, newest measurement first, and
    /// opens the add, edit and chart pages.
    /// </summary>
    public class WeightPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Opened once per view model; the Weight objects placed in Weights come from this
        /// instance, which is why the delete can change them inside its Write.
        /// </summary>
        private readonly Realm _realm = Realm.GetInstance(App.RealmConfiguration);

        public WeightPageViewModel(INavigationService navigationService,
            IPageDialogService pageDialogService, IDeviceService deviceService)
            : base(navigationService, pageDialogService, deviceService)
        {
            Weights = new ObservableRangeCollection<Weight>();

            // IsBusy is set before each await and cleared after it, and each command's CanExecute
            // follows IsNotBusy, so a double tap cannot start a second navigation.
            AddWeightCommand = new DelegateCommand(ExecuteAddWeightCommand).ObservesCanExecute(() => IsNotBusy);
            EditCommand = new DelegateCommand<Weight>(ExecuteEditCommand).ObservesCanExecute(() => IsNotBusy);
            DeleteCommand = new DelegateCommand<Weight>(ExecuteDeleteCommand).ObservesCanExecute(() => IsNotBusy);
            NavigateToWeightChartPageCommand =
                new DelegateCommand(ExecuteNavigateToWeightChartPageCommand).ObservesCanExecute(() => IsNotBusy);
        }

        public ObservableRangeCollection<Weight> Weights { get; }

        public DelegateCommand AddWeightCommand { get; }
        public DelegateCommand<Weight> EditCommand { get; }
        public DelegateCommand<Weight> DeleteCommand { get; }
        public DelegateCommand NavigateToWeightChartPageCommand { get; }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Reloads on every arrival, so a weight saved on the modal edit page shows on return.
            UpdateWeights();
        }

        private void UpdateWeights()
        {
            // Filtering by Settings.CurrentUserId keeps other users' rows on the same device out;
            // ToList materialises the query before it reaches the UI collection.
            var weights = _realm.All<Weight>().Where(w => w.UserId == Settings.CurrentUserId && !w.IsDeleted)
                .OrderByDescending(w => w.MeasuermentDate).ToList();

            // Replaces the contents in one step, so the list never holds rows from an earlier load
            // beside new ones.
            Weights.ReplaceRange(weights);
        }

        private async void ExecuteAddWeightCommand()
        {
            IsBusy = true;
            await _navigationService.NavigateAsync("EditWeightPage", useModalNavigation: true, animated: true);
            IsBusy = false;
        }

        /// <summary>
        /// Passes only the record's Id; the edit page looks the weight up again.
        /// </summary>
        private async void ExecuteEditCommand(Weight weight)
        {
            IsBusy = true;
            var navParams = new NavigationParameters { { "WeightId", weight.Id } };
            await _navigationService.NavigateAsync("EditWeightPage", navParams, useModalNavigation: true, animated: true);
            IsBusy = false;
        }

        private async void ExecuteNavigateToWeightChartPageCommand()
        {
            IsBusy = true;
            await _navigationService.NavigateAsync("WeightChartPage");
            IsBusy = false;
        }

        /// <summary>
        /// Soft delete: the row stays in Realm with IsDeleted set and ISV cleared so sync sends it.
        /// </summary>
        private async void ExecuteDeleteCommand(Weight weight)
        {
            // True only for the Yes button; No returns before anything in Realm is touched.
            var ifDelete = await _pageDialogService.DisplayAlertAsync(null, Resources.AreYouSureToDeleteThisRecord,
                Resources.Yes, Resources.No);

            if (!ifDelete)
                return;

            try
            {
                _realm.Write(() =>
                {
                    weight.IsDeleted = true;
                    weight.ISV = false;
                });
            }
            catch (Exception e)
            {
                Crashes.TrackError(e, new Dictionary<string, string> { { "UserId", Settings.CurrentUserId } });
                await _pageDialogService.DisplayAlertAsync(null, Resources.RemoveFailed, Resources.Ok);
                // Returning here keeps the row on screen, so the list still matches the store
                // after a failed write.
                return;
            }

            // Removes the row locally rather than reloading; the remaining order is unchanged, so
            // no new query is needed.
            Weights.Remove(weight);
        }
    }
}
