/*
 * Lists every live blood glucose record of the current user, newest first, with commands to add,
 * edit and delete records and to open the charts or products page. UpdateBloodGlucoses rebuilds
 * the list on each arrival at the page and after each delete attempt. Adding and editing both
 * navigate to DailyBloodGlucosePage, and editing passes the record under the key "BloodGlucose".
 * Deletion is soft, done by flagging the record inside a Realm write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalviVo.Helpers;
using JalviVo.Models;
using JalviVo.Views;
using MvvmHelpers;
using Prism.Commands;
using Xamarin.Forms.GoogleMaps;
using Realms;
using Microsoft.AppCenter.Crashes;
using Prism.Navigation;
using Prism.Services;

namespace JalviVo.ViewModels
{
    public class BloodGlucosePageViewModel : ViewModelBase
    {
        private readonly Realm _realm;

        public BloodGlucosePageViewModel(INavigationService navigationService, IPageDialogService pageDialogService,
            IDeviceService deviceService) : base(navigationService, pageDialogService, deviceService)
        {
            _realm = Realm.GetInstance(App.RealmConfiguration);

            // Commands are built once here; each one except NavigateToProductsPageCommand observes
            // IsNotBusy, so they are disabled while IsBusy is true during an add or edit
            // navigation.
            NewBloodGlucoseCommand = new DelegateCommand(NavigateToEditBloodGlucosePageAsync).ObservesCanExecute(() => IsNotBusy);

            BloodGlucoses = new MvvmHelpers.ObservableRangeCollection<BloodGlucose>();

            DeleteCommand = new DelegateCommand<BloodGlucose>(DeleteBloodGlucoseAsync).ObservesCanExecute(() => IsNotBusy);
            
            EditBloodGlucoseCommand = new DelegateCommand<BloodGlucose>(NavigateToEditBloodGlucosePageAsync).ObservesCanExecute(() => IsNotBusy);

            NavigateToBloodGlucoseChartsPageCommand = new DelegateCommand(ExecuteNavigateToBloodGlucoseChartsPageCommandAsync).ObservesCanExecute(() => IsNotBusy);
        }

        public DelegateCommand NewBloodGlucoseCommand { get; }
        public DelegateCommand<BloodGlucose> DeleteCommand { get; }
        public DelegateCommand<BloodGlucose> EditBloodGlucoseCommand { get; }
        public DelegateCommand NavigateToBloodGlucoseChartsPageCommand { get; }
        

        private async void ExecuteNavigateToBloodGlucoseChartsPageCommandAsync()
        {
            await _navigationService.NavigateAsync("BloodGlucoseChartsPage");
        }

        private async void DeleteBloodGlucoseAsync(BloodGlucose selectedBloodGlucose)
        {
            var result = await _pageDialogService.DisplayAlertAsync(null, Strings.Resources.AreYouSureToDeleteThisRecord, Strings.Resources.Yes, Strings.Resources.No);
            // Declining the prompt returns early, so the list is not rebuilt.
            if (!result)
                return;
            try
            {
                // Setting IsDeleted hides the record from UpdateBloodGlucoses, but the object is
                // not removed from Realm; ISV is cleared in the same transaction.
                _realm.Write(() =>
                {
                    selectedBloodGlucose.IsDeleted = true;
                    selectedBloodGlucose.ISV = false;
                });
            }
            catch (Exception e)
            {
                // A write failure is logged with the user id and reported in a dialog, after which
                // the list is still rebuilt.
                Crashes.TrackError(e, new Dictionary<string, string>() { { "UserId", Settings.CurrentUserId } });

                await _pageDialogService.DisplayAlertAsync(null, Strings.Resources.RemoveFailed, Strings.Resources.Ok);
            }

            UpdateBloodGlucoses();
        }
        
        private DelegateCommand _navigateToProductsPageCommand;
        public DelegateCommand NavigateToProductsPageCommand =>
            _navigateToProductsPageCommand ?? (_navigateToProductsPageCommand = new DelegateCommand(ExecuteNavigateToProductsPageCommand));

        private async void ExecuteNavigateToProductsPageCommand()
        {
            await _navigationService.NavigateAsync("ProductsPage");
        }

        /// <summary>
        /// This parameterless overload opens DailyBloodGlucosePage with no record, for a new entry;
        /// the overload below passes the chosen record.
        /// </summary>
        private async void NavigateToEditBloodGlucosePageAsync()
        {
            IsBusy = true;
            await _navigationService.NavigateAsync("DailyBloodGlucosePage");
            IsBusy = false;
        }

        private async void NavigateToEditBloodGlucosePageAsync(BloodGlucose bloodGlucose)
        {
            IsBusy = true;
            NavigationParameters parameters = new NavigationParameters { { "BloodGlucose", bloodGlucose } };
            await _navigationService.NavigateAsync("DailyBloodGlucosePage", parameters);
            IsBusy = false;
        }

        private MvvmHelpers.ObservableRangeCollection<BloodGlucose> _bloodGlucoses;

        public MvvmHelpers.ObservableRangeCollection<BloodGlucose> BloodGlucoses
        {
            get => _bloodGlucoses;
            set
            {
                if (Equals(BloodGlucoses, value))
                    return;
                SetProperty(ref _bloodGlucoses, value);
                OnPropertyChanged();
            }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Rebuilding on every arrival means records added or changed on DailyBloodGlucosePage
            // appear when the user comes back.
            UpdateBloodGlucoses();
        }

        private void UpdateBloodGlucoses()
        {
            // ToList materializes the filtered, newest-first query so that ReplaceRange can swap
            // in the whole result at once.
            List<BloodGlucose> bloodGlucoses = _realm.All<BloodGlucose>()
                .Where(b => b.UserId == Settings.CurrentUserId && !b.IsDeleted)
                .OrderByDescending(b => b.TestDate)
                .ToList();

            // Replaces the entire contents, so nothing from the previous rebuild remains; with no
            // records the collection ends up empty.
            BloodGlucoses.ReplaceRange(bloodGlucoses);
        }
    }
}
