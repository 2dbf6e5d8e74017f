using Android.Content;
using Android.Support.V4.App;
using JalviVo.Droid.Services;

namespace JalviVo.Droid.BroadcastReceivers
{
    /// <summary>
    /// Receives the reminder alarms and hands each intent, extras unchanged, to AlarmService,
    /// which posts the notification and sets the next day's alarm.
    /// </summary>
    [BroadcastReceiver(Enabled = true)]
    public class AlarmBroadcastReceiver : BroadcastReceiver
    {
        private const int AlarmJobId = 1000;

        public override void OnReceive(Context context, Intent intent)
        {
            JobIntentService.EnqueueWork(context, Java.Lang.Class.FromType(typeof(AlarmService)), AlarmJobId, intent);
        }
    }
}
