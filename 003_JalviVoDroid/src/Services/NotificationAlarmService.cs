/*
 * Schedules and cancels daily reminder alarms through AlarmManager. Each alarm fires a broadcast
 * to AlarmBroadcastReceiver, and the reminder's request id serves as the pending intent's request
 * code. That code is the only link between setting, cancelling and AlarmService's daily re-arm.
 * CancelAllAlarms also clears all of the app's JobScheduler jobs, then looks up every stored
 * Reminder in Realm and cancels its alarm by request id. The methods need Platform.CurrentActivity
 * to be available.
 */
using Android.App;
using Android.App.Job;
using Android.Content;
using Android.OS;
using JalviVo.Droid.BroadcastReceivers;
using JalviVo.Models;
using JalviVo.Services.Interfaces;
using Java.Lang;
using Realms;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace JalviVo.Droid.Services
{
    class NotificationAlarmService : INotificationAlarmService
    {

        #region Public Methods 

        public async Task<bool> SetAlarmAsync(int requestId, TimeSpan alarmTime, string title, string body)
        {
            DateTime scheduledAlarmTime;

            // Example: at 21:00 with alarmTime 08:30, the time of day is not earlier, so the alarm
            // goes to tomorrow at 08:30. An alarm time equal to the current time also goes to
            // tomorrow.
            if (DateTime.Now.TimeOfDay < alarmTime)
                scheduledAlarmTime = DateTime.Today.Add(alarmTime);
            else
                scheduledAlarmTime = DateTime.Today.AddDays(1).Add(alarmTime);

            var activity = Platform.CurrentActivity;

            Intent myIntent = new Intent(activity, typeof(AlarmBroadcastReceiver));
            myIntent.PutExtra("title", title);
            myIntent.PutExtra("body", body);
            myIntent.PutExtra("requestid", requestId);
            // UpdateCurrent with the same request id reuses the existing pending intent and
            // replaces its extras, so setting an alarm again for an id moves that reminder's
            // alarm.
            PendingIntent pendingIntent = PendingIntent.GetBroadcast(activity, requestId, myIntent, PendingIntentFlags.UpdateCurrent);

            var alarmManager = (AlarmManager)activity.GetSystemService(Context.AlarmService);

            var startTimeInUTC = scheduledAlarmTime.ToUniversalTime();
            // This is the delay in milliseconds from now to the scheduled time. In the 21:00 to
            // 08:30 example it is 11.5 h, or 41,400,000 ms.
            var triggerTime = startTimeInUTC.Ticks / System.TimeSpan.TicksPerMillisecond - DateTime.Now.ToUniversalTime().Ticks / System.TimeSpan.TicksPerMillisecond;

            // Adding the delay to Java's epoch-based clock gives the absolute wall-clock time that
            // RtcWakeup expects.
            var setTime = JavaSystem.CurrentTimeMillis() + triggerTime;

            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                alarmManager.SetExactAndAllowWhileIdle(AlarmType.RtcWakeup, setTime, pendingIntent);
            }
            else if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
            {
                alarmManager.SetExact(AlarmType.RtcWakeup, setTime, pendingIntent);
            }
            else
            {
                alarmManager.Set(AlarmType.RtcWakeup, setTime, pendingIntent);
            }

            // The work is synchronous, so the task is already complete and always returns true.
            return await Task.FromResult(true);
        }

        public bool CancelAlarm(int id)
        {
            var activity = Platform.CurrentActivity;

            var alarmManager = (AlarmManager)activity.GetSystemService(Context.AlarmService);

            Intent myIntent = new Intent(activity, typeof(AlarmBroadcastReceiver));
            // Pending intent matching ignores extras, so an intent with only the receiver and this
            // request code finds the alarm set for that id.
            PendingIntent pendingIntent = PendingIntent.GetBroadcast(activity, id, myIntent, PendingIntentFlags.UpdateCurrent);
            alarmManager.Cancel(pendingIntent);
            return true;
        }
        /// <summary>
        /// Cancels the JobScheduler jobs and, by each reminder's request id, the alarms set
        /// through AlarmManager.
        /// </summary>
        public bool CancelAllAlarms()
        {
            var activity = Platform.CurrentActivity;
            JobScheduler jobScheduler = (JobScheduler)activity.GetSystemService(Context.JobSchedulerService);

            try
            {
                // This cancels every job this app has scheduled, including the daily
                // AlarmJobService chain.
                jobScheduler.CancelAll();
                // Reminders that are not stored in Realm are not cancelled here. An exception
                // partway through leaves earlier cancellations in place and returns false.
                foreach (var reminder in Realm.GetInstance(App.RealmConfiguration).All<Reminder>())
                    CancelAlarm(reminder.RequestId);

                return true;
            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }

        }
        #endregion
    }
}
