/*
 * Lists the current user's blood pressure records that are not marked deleted, newest first, and
 * routes the add, edit, delete, chart and products actions. The list is reloaded from Realm on
 * each navigation to the page. Adding and editing happen on a modal page, opened with or without a
 * record id. Deletion is a soft delete written through the same Realm instance, and the record
 * leaves the bound collection only after that write succeeds. Most commands observe IsNotBusy, so
 * setting IsBusy during a navigation disables them until it ends.
 */
namespace JalviVo.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Helpers;
    using MvvmHelpers;
    using Prism.Commands;
    using Prism.Logging;
    using Prism.Navigation;
    using Prism.Services;
    using Models;
    using Realms;
    using Strings;

    public class BloodPressurePageViewModel : ViewModelBase
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Realm instance opened with the app-wide configuration; every read and write in this
        /// class goes through it.
        /// </summary>
        private readonly Realm _realm;

        private ObservableRangeCollection<BloodPressure> _bloodPressures;

        public BloodPressurePageViewModel(INavigationService navigationService,
            IPageDialogService pageDialogService, IDeviceService deviceService, ILogger logger)
            : base(navigationService, pageDialogService, deviceService)
        {
            _logger = logger;
            _realm = Realm.GetInstance(App.RealmConfiguration);

            // ObservesCanExecute ties the command's availability to IsNotBusy, so a second tap
            // while IsBusy is true cannot start another navigation.
            AddBloodPressureCommand =
                new DelegateCommand(OpenModalPageAsync).ObservesCanExecute(() => IsNotBusy);

            BloodPressures = new ObservableRangeCollection<BloodPressure>();

            DeleteCommand =
                new DelegateCommand<BloodPressure>(DeleteBloodPressureAsync).ObservesCanExecute(() => IsNotBusy);
            EditCommand = new DelegateCommand<BloodPressure>(OpenModalPageAsync).ObservesCanExecute(() => IsNotBusy);

            NavigateToBloodPressureChartsPageCommand = new DelegateCommand(ExecureNavigateToBloodPressureChartsPageCommandAsync).ObservesCanExecute(() => IsNotBusy);
        }

        private async void ExecureNavigateToBloodPressureChartsPageCommandAsync()
        {
            IsBusy = true;
            await _navigationService.NavigateAsync("BloodPressureChartPage");
            IsBusy = false;
        }

        /// <summary>
        /// Opens the edit page for an existing record by passing its Id under the "BloodPressureId"
        /// key; the parameterless overload below opens the same page with no parameter.
        /// </summary>
        private async void OpenModalPageAsync(BloodPressure bloodPressure)
        {
            IsBusy = true;

            var navParams = new NavigationParameters {{"BloodPressureId", bloodPressure.Id}};

            await _navigationService.NavigateAsync("EditBloodPressurePage", navParams, useModalNavigation: true, animated: true);

            IsBusy = false;
        }

        private async void OpenModalPageAsync()
        {
            IsBusy = true;

            await _navigationService.NavigateAsync("EditBloodPressurePage", useModalNavigation: true, animated: true);

            IsBusy = false;

        }

        private async void DeleteBloodPressureAsync(BloodPressure bloodPressure)
        {
            // The record is changed only after the user confirms; declining leaves both Realm and
            // the list untouched.
            var ifDelete = await _pageDialogService.DisplayAlertAsync(null, Resources.AreYouSureToDeleteThisRecord
                , Resources.Yes, Resources.No);

            if (!ifDelete)
                return;

            try
            {
                // Realm objects may only be modified inside a Write transaction. The record is
                // flagged rather than removed, and ISV is reset along with IsDeleted.
                _realm.Write(() =>
                {
                    bloodPressure.IsDeleted = true;
                    bloodPressure.ISV = false;
                });
            }
            catch (Exception e)
            {
                // A failed write is reported with the current user id and shown as an alert, and
                // the early return keeps the item in the list so it still matches the stored data.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e, new Dictionary<string, string>
                {
                    {"UserId", Settings.CurrentUserId}
                });
                await _pageDialogService.DisplayAlertAsync(null, Resources.RemoveFailed, Resources.Ok);
                return;
            }

            BloodPressures.Remove(bloodPressure);
        }

        private void UpdateBloodPressures()
        {
            // Keeps only the current user's non-deleted rows, newest TestDate first; ReplaceRange
            // swaps the contents of the existing collection, so the bound instance stays the same.
            var bloodPressures = _realm.All<BloodPressure>().Where(b => b.UserId == Settings.CurrentUserId && !b.IsDeleted)
                .OrderByDescending(b => b.TestDate).ToList();
            BloodPressures.ReplaceRange(bloodPressures);
        }

        public ObservableRangeCollection<BloodPressure> BloodPressures
        {
            get => _bloodPressures;
            set
            {
                if (Equals(BloodPressures, value))
                    return;
                SetProperty(ref _bloodPressures, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Runs on every navigation to this page, so the list is rebuilt from Realm each time.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            UpdateBloodPressures();
        }

        public DelegateCommand AddBloodPressureCommand { get; }
        public DelegateCommand<BloodPressure> DeleteCommand { get; }
        public DelegateCommand<BloodPressure> EditCommand { get; }
        public DelegateCommand NavigateToBloodPressureChartsPageCommand { get; }

        #region Navigation to Products
        private DelegateCommand _navigateToProductsPageCommand;
        public DelegateCommand NavigateToProductsPageCommand =>
            _navigateToProductsPageCommand ?? (_navigateToProductsPageCommand = new DelegateCommand(ExecuteNavigateToProductsPageCommand));

        private async void ExecuteNavigateToProductsPageCommand()
        {
            await _navigationService.NavigateAsync("ProductsPage");
        }


        #endregion
    }
}
