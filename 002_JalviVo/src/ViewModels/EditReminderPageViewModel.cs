/*
 * Lets the user create or change a daily reminder, stores it in the local Realm, then asks the
 * alarm service to schedule it. OnNavigatedTo fills the type list and, on a fresh navigation only,
 * either loads the stored reminder into the fields or preselects the default type. The save
 * command first checks validation, then adds or updates the reminder inside a Realm write, and
 * finally sets the alarm under the reminder's RequestId. Any failure is sent to App Center and
 * shown in an alert, and the page stays open. The page navigates back only after both the write
 * and the alarm succeed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using JalviVo.Helpers;
using JalviVo.Models;
using JalviVo.Services.Interfaces;
using JalviVo.Strings;
using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Realms;

namespace JalviVo.ViewModels
{
    /// <summary>
    /// Adds or edits one daily reminder (parameter "ReminderId" for editing), stores it and sets
    /// its daily alarm, titled with the reminder type's name.
    /// </summary>
    public class EditReminderPageViewModel : ValidationBase
    {
        /// <summary>
        /// One Realm instance, opened when the view model is built, serves the lookups in
        /// OnNavigatedTo and the writes on save; _reminder stays a live object of it.
        /// </summary>
        private readonly Realm _realm = Realm.GetInstance(App.RealmConfiguration);
        private readonly INotificationAlarmService _notificationAlarmService;
        /// <summary>
        /// Null until an existing reminder is found or a new one is stored; it decides between
        /// adding and editing on save.
        /// </summary>
        private Reminder _reminder;
        private string _comments;
        private List<ReminderType> _reminderTypes;
        private ReminderType _selectedReminderType;
        /// <summary>
        /// Seconds are dropped, so a page opened at 14:37:52 starts at 14:37:00.
        /// </summary>
        private TimeSpan _selectedTime = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, 0);

        public EditReminderPageViewModel(INavigationService navigationService,
            IPageDialogService pageDialogService,
            IDeviceService deviceService,
            INotificationAlarmService notificationAlarmService)
            : base(navigationService, pageDialogService, deviceService)
        {
            _notificationAlarmService = notificationAlarmService;

            // The command is tied to IsNotBusy, so it is disabled while a save runs and a second
            // tap cannot start another.
            SaveReminderCommand = new DelegateCommand(ExecuteSaveReminderCommand).ObservesCanExecute(() => IsNotBusy);
            CancelCommand = new DelegateCommand(async () => await _navigationService.GoBackAsync());
        }

        [Required(ErrorMessage = "عنوان یادآوری نمیتواند خالی باشد")]
        public string Comments
        {
            get => _comments;
            set
            {
                // The incoming value is validated before it is stored, so HasErrors already
                // reflects it when save runs.
                ValidateProperty(value);
                SetProperty(ref _comments, value);
            }
        }

        public List<ReminderType> ReminderTypes
        {
            get => _reminderTypes;
            set => SetProperty(ref _reminderTypes, value);
        }

        [Required(ErrorMessage = "نوع یادآوری را انتخاب کنید")]
        public ReminderType SelectedReminderType
        {
            get => _selectedReminderType;
            set
            {
                ValidateProperty(value);
                SetProperty(ref _selectedReminderType, value);
            }
        }

        public TimeSpan SelectedTime
        {
            get => _selectedTime;
            set => SetProperty(ref _selectedTime, value);
        }

        public DelegateCommand SaveReminderCommand { get; }
        public DelegateCommand CancelCommand { get; }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Only a fresh navigation loads data; coming back to this page keeps what the user has
            // typed.
            if (parameters.GetNavigationMode() != NavigationMode.New)
            {
                return;
            }

            ReminderTypes = _realm.All<ReminderType>()
                .Where(t => !t.IsDeleted)
                .OrderBy(t => t.SortOrder)
                .ToList();

            if (parameters.TryGetValue<string>("ReminderId", out var reminderId))
            {
                _reminder = _realm.Find<Reminder>(reminderId);
            }

            // A missing id and an id that Find did not match both lead to add mode. If no type is
            // marked default, the selection stays null.
            if (_reminder == null)
            {
                SelectedReminderType = ReminderTypes.FirstOrDefault(t => t.IsDefault);
                return;
            }

            Comments = _reminder.Comments;
            SelectedTime = _reminder.Time;
            SelectedReminderType = ReminderTypes.FirstOrDefault(t => t.Id == _reminder.ReminderTypeId);
        }

        /// <summary>
        /// Setting the alarm again under the reminder's RequestId replaces its earlier alarm. Once
        /// stored, the reminder is kept in _reminder, so a save retried after a failed alarm edits
        /// it rather than adding a second one.
        /// </summary>
        private async void ExecuteSaveReminderCommand()
        {
            // All validation errors are joined into one alert, and nothing is written.
            if (HasErrors)
            {
                await _pageDialogService.DisplayAlertAsync(null, GetAllErrors().ConcatAllInOne(), Resources.Ok);
                return;
            }

            IsBusy = true;

            try
            {
                if (_reminder == null)
                {
                    var reminder = new Reminder { UserId = Settings.CurrentUserId };

                    _realm.Write(() =>
                    {
                        // Alarms are per device, so the id is unique among every user's reminders.
                        var lastReminder = _realm.All<Reminder>().OrderByDescending(r => r.RequestId).FirstOrDefault();
                        // The new id is one more than the highest stored RequestId: with 7 as the
                        // highest it is 8, and with no reminders it is 1. The read and the add
                        // share one write transaction.
                        reminder.RequestId = (lastReminder?.RequestId ?? 0) + 1;
                        FillReminder(reminder);
                        _realm.Add(reminder);
                    });

                    _reminder = reminder;
                }
                else
                {
                    // A stored reminder is a live Realm object, so its fields can only be changed
                    // inside Write.
                    _realm.Write(() => FillReminder(_reminder));
                }

                // A false result is turned into an exception so it takes the same tracking and
                // alert path as a thrown error.
                if (!await _notificationAlarmService.SetAlarmAsync(_reminder.RequestId, SelectedTime, SelectedReminderType.Name, Comments))
                {
                    throw new InvalidOperationException("The alarm of reminder " + _reminder.Id + " was not set.");
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e, new Dictionary<string, string> { { "UserId", Settings.CurrentUserId } });
                await _pageDialogService.DisplayAlertAsync(null, Resources.SaveWasNotSuccessful, Resources.Ok);
                return;
            }
            finally
            {
                // Runs on both paths, so IsBusy is cleared before the alert or the navigation
                // back.
                IsBusy = false;
            }

            await _navigationService.GoBackAsync();
        }

        /// <summary>
        /// Copies the form onto a reminder. Both the ReminderTypeId that OnNavigatedTo matches on
        /// and the ReminderType link are set, so the two stay in step.
        /// </summary>
        private void FillReminder(Reminder reminder)
        {
            reminder.Comments = Comments;
            reminder.TimeTicks = SelectedTime.Ticks;
            reminder.ReminderTypeId = SelectedReminderType.Id;
            reminder.ReminderType = SelectedReminderType;
        }
    }
}
