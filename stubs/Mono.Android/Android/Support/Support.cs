// Stands in for the Android Support libraries: v4 NotificationCompat/NotificationManagerCompat/JobIntentService, v7 AppCompatActivity and Toolbar.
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

            public Builder SetDefaults(int defaults) { return this; }
            public Builder SetContentTitle(string title) { _n.ContentTitle = title; return this; }
            public Builder SetContentText(string text) { _n.ContentText = text; return this; }
            public Builder SetSmallIcon(int icon) { return this; }
            public Builder SetLargeIcon(Android.Graphics.Bitmap icon) { return this; }
            public Builder SetContentIntent(PendingIntent intent) { return this; }

            /// <summary>
            /// Only the title and text reach the built Notification; the defaults, icons and
            /// content intent set above are dropped, unlike the support library's builder.
            /// </summary>
            public Notification Build() => new Notification
            {
                ContentTitle = _n.ContentTitle, ContentText = _n.ContentText,
            };
        }
    }

    // Posts through the system NotificationManager, so both managers show the same notifications.
    public class NotificationManagerCompat : Java.Lang.Object
    {
        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();

        public void Notify(int id, Notification notification) => AndroidHost.NotificationManager.Notify(id, notification);
    }

    public abstract class JobIntentService : Service
    {
        protected abstract void OnHandleWork(Intent intent);

        public static void EnqueueWork(Context context, Java.Lang.Class cls, int jobId, Intent work)
        {
            var type = cls.Type;
            var copy = new Intent(work);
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
    }
}
