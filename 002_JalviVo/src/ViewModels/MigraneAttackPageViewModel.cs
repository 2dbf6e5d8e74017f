/*
 * Shows the current user's migraine attacks that are not marked deleted, newest first, and lets
 * the user add, edit or soft-delete them. The list is reloaded from the Realm database on each
 * navigation to the page. Add and edit open the edit page modally, and edit passes the attack's
 * Id. Delete asks for confirmation, then flags the attack and its linked pre-attack conditions in
 * one Realm write and drops the attack from the bound list.
 */
namespace JalviVo.ViewModels
{
    using Microsoft.AppCenter.Crashes;
    using MvvmHelpers;
    using Prism.Commands;
    using Prism.Logging;
    using Prism.Navigation;
    using Prism.Services;
    using Realms;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using JalviVo.Helpers;
    using JalviVo.Models;
    using JalviVo.Strings;

    public class MigraneAttackPageViewModel : ViewModelBase
    {
        #region Fields

        private readonly ILogger _logger;
        /// <summary>
        /// Opened once with the app-wide configuration and used both for the list query and for the
        /// delete transaction.
        /// </summary>
        private readonly Realm _realm = Realm.GetInstance(App.RealmConfiguration);

        private ObservableRangeCollection<MigraineAttack> _migraineAttacks;

        private DelegateCommand _navigateToProductsPageCommand;
        private DelegateCommand _addNewAttackCommand;
        private DelegateCommand<MigraineAttack> _editCommand;
        private DelegateCommand<MigraineAttack> _deleteCommand;

        #endregion

        #region Constructor

        public MigraneAttackPageViewModel(
            INavigationService navigationService,
            IPageDialogService pageDialogService,
            IDeviceService deviceService,
            ILogger logger) : base(navigationService, pageDialogService, deviceService)
        {
            _logger = logger;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Created lazily and then reused, so ReplaceRange and Remove change the same collection
        /// the view is bound to.
        /// </summary>
        public ObservableRangeCollection<MigraineAttack> MigraineAttacks => _migraineAttacks ??= new ObservableRangeCollection<MigraineAttack>();

        #endregion

        #region Overrides

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Reloads on every navigation to this page, not just the first.
            UpdateMigraneAttacks();
        }

        #endregion

        #region Private Methods

        void UpdateMigraneAttacks()
        {
            // Records of other users and records with IsDeleted set are skipped. ToList runs the
            // query before the results go into the collection.
            var migraineAttacks = _realm.All<MigraineAttack>().Where(w => w.UserId == Settings.CurrentUserId && !w.IsDeleted).OrderByDescending(m => m.AttackDate).ToList();

            // Swaps the whole contents in one operation instead of adding items one by one.
            MigraineAttacks.ReplaceRange(migraineAttacks);
        }

        #endregion

        #region Commands

        public DelegateCommand NavigateToProductsPageCommand => _navigateToProductsPageCommand ??= new DelegateCommand(ExecuteNavigateToProductsPageCommand);

        async void ExecuteNavigateToProductsPageCommand() => await _navigationService.NavigateAsync(nameof(Views.ProductsPage));

        public DelegateCommand AddNewAttackCommand => _addNewAttackCommand ??= new DelegateCommand(ExecuteAddNewAttackCommand).ObservesCanExecute(() => IsNotBusy);

        async void ExecuteAddNewAttackCommand()
        {
            // While IsBusy is true, ObservesCanExecute disables add, edit and delete, so repeated
            // taps are ignored until navigation finishes.
            IsBusy = true;
            await _navigationService.NavigateAsync(nameof(Views.EditMigraineAttackPage), null, useModalNavigation: true, animated: true);
            IsBusy = false;
        }

        public DelegateCommand<MigraineAttack> EditCommand => _editCommand ??= new DelegateCommand<MigraineAttack>(ExecuteEditCommand).ObservesCanExecute(() => IsNotBusy);

        async void ExecuteEditCommand(MigraineAttack attack)
        {
            IsBusy = true;
            // The edit page gets the attack's Id under the "AttackId" key. Adding a new attack
            // passes no parameters.
            NavigationParameters navigationParameters = new NavigationParameters { { "AttackId", attack.Id } };
            await _navigationService.NavigateAsync(nameof(Views.EditMigraineAttackPage), navigationParameters, useModalNavigation: true, animated: true);
            IsBusy = false;
        }

        public DelegateCommand<MigraineAttack> DeleteCommand => _deleteCommand ??= new DelegateCommand<MigraineAttack>(ExecuteDeleteCommand).ObservesCanExecute(() => IsNotBusy);

        async void ExecuteDeleteCommand(MigraineAttack attack)
        {
            // Choosing No returns before anything is changed.
            if (!await _pageDialogService.DisplayAlertAsync(null, Resources.AreYouSureToDeleteThisRecord, Resources.Yes, Resources.No))
                return;

            try
            {
                // All flag changes happen inside one write transaction, so either they all commit
                // or none do.
                _realm.Write(() =>
                {
                    var preAttackConditions = _realm.All<MigrainePreAttackCondition>().Where(p => p.MigraineAttackId == attack.Id && !p.IsDeleted).ToList();
                    foreach (var preAttackCondition in preAttackConditions)
                    {
                        preAttackCondition.IsDeleted = true;
                        // ISV is set to false on every record changed here, both the conditions
                        // and the attack.
                        preAttackCondition.ISV = false;
                    }

                    attack.IsDeleted = true;
                    attack.ISV = false;
                });
            }
            catch (Exception ex)
            {
                // On failure the error is reported with the user id and an alert is shown. The
                // list is left unchanged.
                Crashes.TrackError(ex, new Dictionary<string, string> { { "UserId", Settings.CurrentUserId } });
                await _pageDialogService.DisplayAlertAsync(null, Resources.RemoveFailed, Resources.Ok);

                return;
            }

            // Runs only after the write commits. The record stays in the database with IsDeleted
            // set.
            MigraineAttacks.Remove(attack);
        }

        #endregion
    }
}
