// Stands in for android.content.Context/ContextWrapper, ComponentName and BroadcastReceiver (+ attribute).
using System;
using Android.App;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";
        public const string JobSchedulerService = "jobscheduler";
        public const string NotificationService = "notification";
        public const string PrintService = "print";

        public virtual string PackageName => AndroidHost.PackageName;
        public virtual PM.PackageManager PackageManager { get; } = new PM.PackageManager();
        /// <summary>
        /// Always the system resources, where Android's Context.Resources gives the app's own
        /// resources.
        /// </summary>
        public virtual Res.Resources Resources => Res.Resources.System;

        /// <summary>
        /// Only the four services named above are known: any other name gives null, where Android
        /// returns many more.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name) => AndroidHost.GetSystemService(name);
        public virtual void StartActivity(Intent intent) => AndroidHost.StartActivity(this, intent);
    }

    public class ContextWrapper : Context { }

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context context, Java.Lang.Class cls) { Type = cls.Type; }
        public ComponentName(Context context, Type type) { Type = type; }

        internal Type Type { get; }
        public string PackageName => AndroidHost.PackageName;
        public string ClassName => Type.FullName;

        public override bool Equals(object obj) => obj is ComponentName c && c.Type == Type;
        public override int GetHashCode() => Type.GetHashCode();
        public override string ToString() => "ComponentInfo{" + PackageName + "/" + ClassName + "}";
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; } = true;
        public bool Exported { get; set; }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public static Resources System { get; } = new Resources();
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

    [Flags]
    public enum ConfigChanges
    {
        Mcc = 0x1, Mnc = 0x2, Locale = 0x4, Touchscreen = 0x8, Keyboard = 0x10, KeyboardHidden = 0x20,
        Navigation = 0x40, Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400,
        SmallestScreenSize = 0x800, Density = 0x1000, LayoutDirection = 0x2000, FontScale = 0x40000000,
    }
}
