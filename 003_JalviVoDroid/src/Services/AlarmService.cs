/*
 * Runs as queued background work when a reminder alarm fires. It posts a notification that opens
 * SplashActivity when tapped, then sets the same reminder again for 24 hours later through
 * AlarmManager. Title, body and request id arrive in the intent extras and are copied into the
 * next broadcast intent, so each firing schedules its successor.
 */
using System;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using JalviVo.Droid.BroadcastReceivers;

namespace JalviVo.Droid.Services
{
    [Service(Name = "com.FendaZa.JalviVo.AlarmService"
            , Permission = "android.permission.BIND_JOB_SERVICE")]
    public class AlarmService : JobIntentService
    {
        #region Overridden Methods 

        protected override void OnHandleWork(Intent intent)
        {
            var title = intent.Extras.GetString("title");
            var body = intent.Extras.GetString("body");
            // GetInt yields 0 when the extra is absent, and that value then becomes the request
            // code of the next alarm.
            var requestId = intent.Extras.GetInt("requestid");

            // Decoded from the same drawable as the small icon used in AlarmJobService and shown
            // as the notification's large image.
            Bitmap notificationIconLarge = BitmapFactory.DecodeResource(Resources, Resource.Drawable.ic_stat_ralronex_icon);

            NotificationCompat.Builder builder = new NotificationCompat.Builder(this)
                 .SetDefaults((int)NotificationDefaults.All)
                 .SetContentTitle("یادآوری " + title)
                 .SetContentText(body)
                 .SetLargeIcon(notificationIconLarge)
                 .SetSmallIcon(Resource.Drawable.iconimage);

            var mainIntent = new Android.Content.Intent(this, typeof(SplashActivity));
            // Every notification shares request code 10 with UpdateCurrent, so they all reuse one
            // pending intent that launches SplashActivity.
            PendingIntent resultPendingIntent = PendingIntent.GetActivity(this, 10, mainIntent, PendingIntentFlags.UpdateCurrent);

            builder.SetContentIntent(resultPendingIntent);

            Notification notification = builder.Build();
            var notificationManager = NotificationManagerCompat.From(this);
            var rnd = new Random();
            // A random id in [0, 900000) keeps successive reminders from replacing one another in
            // most cases. Two notifications that draw the same id do overwrite each other.
            var uniqueId = rnd.Next(0, 900000);
            notificationManager.Notify(uniqueId, notification);

            //Schedule repeat alarm
            Intent alarmIntent = new Intent(this, typeof(AlarmBroadcastReceiver));
            alarmIntent.PutExtra("title", title);
            alarmIntent.PutExtra("body", body);
            alarmIntent.PutExtra("requestid", requestId);
            // The request id is the request code, so this pending intent matches the one set by
            // NotificationAlarmService for the same reminder. The new alarm then replaces that
            // reminder's alarm rather than adding a second one.
            PendingIntent pendingIntent = PendingIntent.GetBroadcast(this, requestId, alarmIntent, PendingIntentFlags.UpdateCurrent);

            var alarmManager = (AlarmManager)GetSystemService(Context.AlarmService);
            // 1000 × 60 × 60 × 24 = 86,400,000 ms.
            const int IntervalOneDay = 1000 * 60 * 60 * 24;
            // The next trigger is counted from the moment this work runs, not from the previous
            // trigger time.
            var setTime = Java.Lang.JavaSystem.CurrentTimeMillis() + IntervalOneDay;

            // for precise Time:
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                // API 23 and later: the alarm fires exactly, even while the device is in Doze
                // idle.
                alarmManager.SetExactAndAllowWhileIdle(AlarmType.RtcWakeup, setTime, pendingIntent);
            }
            else if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
            {
                alarmManager.SetExact(AlarmType.RtcWakeup, setTime, pendingIntent);
            }
            else
            {
                // Before API 19, Set already fired at the exact time.
                alarmManager.Set(AlarmType.RtcWakeup, setTime, pendingIntent);
            }
        }
        #endregion

    }
}
