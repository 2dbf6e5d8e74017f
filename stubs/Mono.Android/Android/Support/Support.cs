// Stands in for the Android Support libraries: v4 NotificationCompat/NotificationManagerCompat/JobIntentService, v7 AppCompatActivity and Toolbar.
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace Android.Support.V4.App
{
    public class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            readonly Notification _n = new Notification();

            public Builder(Context context) { }
            public Builder(Context context, string channelId) { _n.ChannelId = channelId; }

            public Builder SetDefaults(int defaults) { _n.Defaults = defaults; return this; }
            public Builder SetContentTitle(string title) { _n.ContentTitle = title; return this; }
            public Builder SetContentText(string text) { _n.ContentText = text; return this; }
            public Builder SetSmallIcon(int icon) { _n.SmallIcon = icon; return this; }
            public Builder SetLargeIcon(Android.Graphics.Bitmap icon) { _n.LargeIcon = icon; return this; }
            public Builder SetContentIntent(PendingIntent intent) { _n.ContentIntent = intent; return this; }
            public Builder SetAutoCancel(bool autoCancel) { _n.AutoCancel = autoCancel; return this; }
            public Builder SetChannelId(string channelId) { _n.ChannelId = channelId; return this; }

            public Notification Build() => new Notification
            {
                ContentTitle = _n.ContentTitle, ContentText = _n.ContentText, SmallIcon = _n.SmallIcon, LargeIcon = _n.LargeIcon,
                Defaults = _n.Defaults, ContentIntent = _n.ContentIntent, ChannelId = _n.ChannelId, AutoCancel = _n.AutoCancel,
            };
        }
    }

    // Posts through the system NotificationManager, so both managers show the same notifications.
    public class NotificationManagerCompat : Java.Lang.Object
    {
        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();

        public void Notify(int id, Notification notification) => AndroidHost.NotificationManager.Notify(id, notification);
        public void Cancel(int id) => AndroidHost.NotificationManager.Cancel(id);
        public void CancelAll() => AndroidHost.NotificationManager.CancelAll();
    }

    public abstract class JobIntentService : Service
    {
        // Work handed to a JobIntentService: (service type, job id, intent), in order.
        public static List<(System.Type Service, int JobId, Intent Work)> Enqueued { get; } = new List<(System.Type, int, Intent)>();

        protected abstract void OnHandleWork(Intent intent);

        public static void EnqueueWork(Context context, Java.Lang.Class cls, int jobId, Intent work)
        {
            var type = cls.Type;
            var copy = new Intent(work);
            lock (Enqueued) Enqueued.Add((type, jobId, copy));
            AndroidHost.RunService<JobIntentService>(type, service => service.OnHandleWork(copy));
        }
    }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.App.Activity { }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : Android.Views.ViewGroup
    {
        public Android.Views.IMenu Menu { get; } = new Android.Views.Menu();
        public string Title { get; set; }
    }
}
