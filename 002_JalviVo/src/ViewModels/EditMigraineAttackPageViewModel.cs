/*
 * Backs the page for adding or editing one migraine attack stored in Realm. OnNavigatedTo fills
 * the severity and condition lookups from this view model's own Realm instance. For an edit it
 * loads the attack and selects the matching lookup objects; for a new attack it picks the default
 * severity. SaveCommand then writes in one transaction the attack fields and the link rows to
 * pre-attack conditions, soft-deleting those no longer selected and adding those newly selected.
 * The load must run before a save, since the save relies on the lookups and the loaded attack.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using JalviVo.Helpers;
using JalviVo.Models;
using JalviVo.Strings;
using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Realms;

namespace JalviVo.ViewModels
{
    /// <summary>
    /// Adds a migraine attack, or edits the one whose Id arrives as "AttackId": date and time,
    /// severity, the conditions that came before it (one MigrainePreAttackCondition row each) and
    /// comments.
    /// </summary>
    public class EditMigraineAttackPageViewModel : ValidationBase
    {
        /// <summary>
        /// Opened when the view model is built. The lookups, the loaded attack and the saved rows
        /// all belong to this one instance, which is why objects picked in the UI can be linked
        /// inside its Write.
        /// </summary>
        private readonly Realm _realm = Realm.GetInstance(App.RealmConfiguration);
        /// <summary>
        /// Null for a new attack; OnNavigatedTo sets it when an AttackId is given.
        /// </summary>
        private MigraineAttack _attack;
        /// <summary>
        /// A new attack defaults to the current local date and time.
        /// </summary>
        private DateTime _attackDate = DateTime.Now.Date;
        /// <summary>
        /// The time part of now, seconds included; SaveAttackAsync adds it to AttackDate to get the
        /// stored moment.
        /// </summary>
        private TimeSpan _attackTime = DateTime.Now.TimeOfDay;
        private List<AttackSeverity> _attackSeverities;
        private AttackSeverity _attackSeverity;
        private List<PreAttackCondition> _preAttackConditions;
        private List<PreAttackCondition> _selectedPreAttackConditions = new List<PreAttackCondition>();
        private string _comments;

        public EditMigraineAttackPageViewModel(
            INavigationService navigationService,
            IPageDialogService pageDialogService,
            IDeviceService deviceService) :
            base(navigationService, pageDialogService, deviceService)
        {
            SaveCommand = new DelegateCommand(SaveAttackAsync);
            CancelCommand = new DelegateCommand(NavigateBackAsync);
        }

        public DateTime AttackDate
        {
            get => _attackDate;
            set => SetProperty(ref _attackDate, value);
        }

        public TimeSpan AttackTime
        {
            get => _attackTime;
            set => SetProperty(ref _attackTime, value);
        }

        public List<AttackSeverity> AttackSeverities
        {
            get => _attackSeverities;
            set => SetProperty(ref _attackSeverities, value);
        }

        [Required(ErrorMessage = "شدت حمله را انتخاب کنید")]
        public AttackSeverity AttackSeverity
        {
            get => _attackSeverity;
            set
            {
                // With the same value, neither validation nor a change notice runs.
                if (Equals(_attackSeverity, value))
                {
                    return;
                }

                // Validation sees the incoming value before it is stored.
                ValidateProperty(value);
                SetProperty(ref _attackSeverity, value);
            }
        }

        public List<PreAttackCondition> PreAttackConditions
        {
            get => _preAttackConditions;
            set => SetProperty(ref _preAttackConditions, value);
        }

        /// <summary>
        /// Items of PreAttackConditions; the MultiSelect adds and removes them in place.
        /// </summary>
        public List<PreAttackCondition> SelectedPreAttackConditions
        {
            get => _selectedPreAttackConditions;
            set => SetProperty(ref _selectedPreAttackConditions, value);
        }

        public string Comments
        {
            get => _comments;
            set => SetProperty(ref _comments, value);
        }

        public DelegateCommand SaveCommand { get; }
        public DelegateCommand CancelCommand { get; }

        private async void NavigateBackAsync()
        {
            await _navigationService.GoBackAsync();
        }

        private async void SaveAttackAsync()
        {
            // Set before the error check; both the early return and the finally below reset it.
            IsBusy = true;

            if (HasErrors)
            {
                var errors = GetAllErrors();

                await _pageDialogService.DisplayAlertAsync(null, errors.ConcatAllInOne(), Resources.Ok);

                IsBusy = false;
                return;
            }

            // A null list counts as no conditions selected.
            var selectedConditions = SelectedPreAttackConditions ?? new List<PreAttackCondition>();

            try
            {
                // All changes go in one transaction. If anything throws inside, nothing is
                // committed, so the attack and its condition rows are never half saved.
                _realm.Write(() =>
                {
                    var attack = _attack;
                    if (attack == null)
                    {
                        attack = new MigraineAttack
                        {
                            UserId = Settings.CurrentUserId,
                            User = _realm.All<User>().FirstOrDefault(u => u.Id == Settings.CurrentUserId)
                        };
                        _realm.Add(attack);
                    }

                    // The date at midnight plus the time of day: 00:00 of the chosen day plus
                    // 14:05 stores that day at 14:05, with the device's local offset.
                    attack.AttackDate = AttackDate.Add(AttackTime);
                    attack.AttackSeverityId = AttackSeverity.Id;
                    attack.AttackSeverity = AttackSeverity;
                    attack.Description = Comments;
                    // An edit has to reach the server again; a new record starts unsynced anyway.
                    attack.ISV = false;

                    // Read into a list before the new rows below are added, so the new rows are
                    // never compared with themselves; rows already soft-deleted are left out.
                    var storedConditions = _realm.All<MigrainePreAttackCondition>()
                        .Where(c => c.MigraineAttackId == attack.Id && !c.IsDeleted)
                        .ToList();

                    // Conditions the user switched off are soft-deleted.
                    foreach (var stored in storedConditions
                        .Where(c => selectedConditions.All(s => s.Id != c.PreAttackConditionId)))
                    {
                        // The row is marked rather than removed, with ISV false, so the deletion
                        // still goes to the server.
                        stored.IsDeleted = true;
                        stored.ISV = false;
                    }

                    // Conditions the user switched on get a row each.
                    foreach (var condition in selectedConditions
                        .Where(s => storedConditions.All(c => c.PreAttackConditionId != s.Id)))
                    {
                        // For example, with A and B stored and B and C selected, A is marked
                        // deleted, C gets a new row and B is untouched. A condition deleted
                        // earlier and selected again gets a fresh row.
                        _realm.Add(new MigrainePreAttackCondition
                        {
                            MigraineAttackId = attack.Id,
                            MigraineAttack = attack,
                            PreAttackConditionId = condition.Id,
                            PreAttackCondition = condition
                        });
                    }
                });
            }
            catch (Exception e)
            {
                // The error is reported with the current user id; the transaction was not
                // committed.
                Crashes.TrackError(e, new Dictionary<string, string> { { "UserId", Settings.CurrentUserId } });
                await _pageDialogService.DisplayAlertAsync(null, Resources.SaveWasNotSuccessful, Resources.Ok);
                // The page stays open so the user can retry.
                return;
            }
            finally
            {
                // Also runs when the catch returns.
                IsBusy = false;
            }

            // Only a successful save leaves the page.
            await _navigationService.GoBackAsync();
        }

        private void FillLookups()
        {
            // Deleted entries are hidden and the rest follow SortOrder. ToList gives the pickers
            // fixed lists whose objects are the ones later matched by reference.
            AttackSeverities = _realm.All<AttackSeverity>()
                .Where(s => !s.IsDeleted)
                .OrderBy(s => s.SortOrder)
                .ToList();

            PreAttackConditions = _realm.All<PreAttackCondition>()
                .Where(c => !c.IsDeleted)
                .OrderBy(c => c.SortOrder)
                .ToList();
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Lookups first, so the severity validated by the base is the one shown.
            if (parameters.GetNavigationMode() == NavigationMode.New)
            {
                FillLookups();

                if (parameters.TryGetValue<string>("AttackId", out var attackId))
                {
                    _attack = _realm.Find<MigraineAttack>(attackId);

                    if (_attack == null)
                    {
                        // An unknown id stops the load instead of opening an empty form.
                        throw new ArgumentOutOfRangeException("MigraineAttack with the given id was not found. \n ID = " + attackId);
                    }

                    // The stored moment is shown in local time, split back into the date and time
                    // pickers.
                    AttackDate = _attack.AttackDate.LocalDateTime.Date;
                    AttackTime = _attack.AttackDate.LocalDateTime.TimeOfDay;
                    // Taken from AttackSeverities so the picker gets one of its own items; null if
                    // that severity is no longer listed.
                    AttackSeverity = AttackSeverities.FirstOrDefault(s => s.Id == _attack.AttackSeverityId);
                    Comments = _attack.Description;

                    // ToList runs the Realm query first, so the Id projection runs in memory, as
                    // Realm queries do not translate Select.
                    var conditionIds = _realm.All<MigrainePreAttackCondition>()
                        .Where(c => c.MigraineAttackId == _attack.Id && !c.IsDeleted)
                        .ToList()
                        .Select(c => c.PreAttackConditionId)
                        .ToList();

                    // The selected items must be the very objects of PreAttackConditions, as the
                    // MultiSelect matches them by reference.
                    SelectedPreAttackConditions = PreAttackConditions.Where(c => conditionIds.Contains(c.Id)).ToList();
                }
                else
                {
                    // A new attack starts on the severity marked IsDefault, or null when there is
                    // none.
                    AttackSeverity = AttackSeverities.FirstOrDefault(s => s.IsDefault);
                }
            }

            base.OnNavigatedTo(parameters);
        }
    }
}
