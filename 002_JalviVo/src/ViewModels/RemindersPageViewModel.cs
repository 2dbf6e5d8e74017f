/*
 * Lists the current user's reminders from the local Realm database and lets the user add, edit or
 * delete them. Adding and editing open the editor page modally, passing the reminder id when
 * editing. The list is reloaded each time this page is shown again. Deleting asks for
 * confirmation, marks the stored reminder deleted inside a write transaction and cancels its alarm
 * by request id. The reminder leaves the list only when both steps succeed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalviVo.Helpers;
using JalviVo.Models;
using JalviVo.Services.Interfaces;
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
    /// The current user's daily reminders, earliest time first; opens the editor to add or edit
    /// one, and deletes one together with its alarm.
    /// </summary>
    public class RemindersPageViewModel : ViewModelBase
    {
        /// <summary>
        /// One Realm instance per view model, opened when the view model is created.
        /// </summary>
        private readonly Realm _realm = Realm.GetInstance(App.RealmConfiguration);
        private readonly INotificationAlarmService _notificationAlarmService;

        public RemindersPageViewModel(INavigationService navigationService,
            IPageDialogService pageDialogService,
            IDeviceService deviceService,
            INotificationAlarmService notificationAlarmService)
            : base(navigationService, pageDialogService, deviceService)
        {
            _notificationAlarmService = notificationAlarmService;

            // All three commands are disabled while busy, so a second tap cannot open the editor
            // twice.
            AddReminderCommand = new DelegateCommand(ExecuteAddReminderCommand).ObservesCanExecute(() => IsNotBusy);
            EditCommand = new DelegateCommand<Reminder>(ExecuteEditCommand).ObservesCanExecute(() => IsNotBusy);
            DeleteCommand = new DelegateCommand<Reminder>(ExecuteDeleteCommand).ObservesCanExecute(() => IsNotBusy);
        }

        public ObservableRangeCollection<Reminder> Reminders { get; } = new ObservableRangeCollection<Reminder>();

        public DelegateCommand AddReminderCommand { get; }
        public DelegateCommand<Reminder> EditCommand { get; }
        public DelegateCommand<Reminder> DeleteCommand { get; }

        /// <summary>
        /// Reloads on every arrival, so a return from the editor shows its changes.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Ascending TimeTicks puts the earliest time first; deleted rows and other users'
            // reminders are left out.
            Reminders.ReplaceRange(_realm.All<Reminder>()
                .Where(r => r.UserId == Settings.CurrentUserId && !r.IsDeleted)
                .OrderBy(r => r.TimeTicks)
                .ToList());
        }

        private async void ExecuteAddReminderCommand()
        {
            IsBusy = true;

            // IsBusy stays set until the modal navigation call returns.
            await _navigationService.NavigateAsync("EditReminderPage", useModalNavigation: true);

            IsBusy = false;
        }

        private async void ExecuteEditCommand(Reminder reminder)
        {
            IsBusy = true;

            // The editor receives only the id, not the Reminder object.
            var navigationParameters = new NavigationParameters { { "ReminderId", reminder.Id } };
            await _navigationService.NavigateAsync("EditReminderPage", navigationParameters, useModalNavigation: true);

            IsBusy = false;
        }

        /// <summary>
        /// Soft delete: the row stays with IsDeleted set, and its alarm is cancelled.
        /// </summary>
        private async void ExecuteDeleteCommand(Reminder reminder)
        {
            if (!await _pageDialogService.DisplayAlertAsync(null, Resources.AreYouSureToDeleteThisRecord, Resources.Yes, Resources.No))
            {
                return;
            }

            try
            {
                // Realm objects can only be changed inside Write; the row is kept, with IsDeleted
                // set.
                _realm.Write(() => reminder.IsDeleted = true);
                _notificationAlarmService.CancelAlarm(reminder.RequestId);
            }
            catch (Exception e)
            {
                // A failure in either step lands here, and the list is left unchanged.
                Crashes.TrackError(e, new Dictionary<string, string> { { "UserId", Settings.CurrentUserId } });
                await _pageDialogService.DisplayAlertAsync(null, Resources.RemoveFailed, Resources.Ok);
                return;
            }

            // Removed from the list directly instead of rerunning the query.
            Reminders.Remove(reminder);
        }
    }
}
