// Stands in for android.app Notification/NotificationManager, PendingIntent and AlarmManager: they keep what the app posts and schedules.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.App
{
    [Flags]
    public enum NotificationDefaults { All = -1, Sound = 1, Vibrate = 2, Lights = 4 }

    public class Notification : Java.Lang.Object
    {
        public string ContentTitle { get; internal set; }
        public string ContentText { get; internal set; }

        public override string ToString() => $"Notification {{ title={ContentTitle} text={ContentText} }}";
    }

    public class NotificationManager : Java.Lang.Object
    {
        // Every Notify in order.
        public List<(int Id, Notification Notification)> Posted { get; } = new List<(int, Notification)>();

        /// <summary>
        /// A second Notify with the same id adds another entry, where Android replaces the
        /// notification already shown under that id.
        /// </summary>
        public void Notify(int id, Notification notification)
        {
            lock (Posted) Posted.Add((id, notification));
        }

        internal void Clear() { lock (Posted) Posted.Clear(); }
    }

    [Flags]
    public enum PendingIntentFlags { OneShot = 0x40000000, NoCreate = 0x20000000, CancelCurrent = 0x10000000, UpdateCurrent = 0x08000000, Immutable = 0x04000000, Mutable = 0x02000000 }

    public enum PendingIntentKind { Activity, Broadcast }

    public sealed class PendingIntent : Java.Lang.Object
    {
        static readonly List<PendingIntent> s_all = new List<PendingIntent>();

        PendingIntent(PendingIntentKind kind, int requestCode, Intent intent) { Kind = kind; RequestCode = requestCode; Intent = intent; }

        public PendingIntentKind Kind { get; }
        public int RequestCode { get; }
        public Intent Intent { get; private set; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(PendingIntentKind.Activity, requestCode, intent, flags);
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(PendingIntentKind.Broadcast, requestCode, intent, flags);

        // Same kind, request code and filterEquals intent give the same PendingIntent; extras don't count.
        static PendingIntent Get(PendingIntentKind kind, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            lock (s_all)
            {
                var found = s_all.FirstOrDefault(p => p.Kind == kind && p.RequestCode == requestCode && p.Intent.FilterEquals(intent));
                // Here CancelCurrent only drops the old object from the list, and it can still be
                // sent, while Android cancels it.
                if (found != null && flags.HasFlag(PendingIntentFlags.CancelCurrent)) { s_all.Remove(found); found = null; }
                if (found != null)
                {
                    if (flags.HasFlag(PendingIntentFlags.UpdateCurrent)) found.Intent.ReplaceExtras(intent.Extras);
                    return found;
                }
                if (flags.HasFlag(PendingIntentFlags.NoCreate)) return null;
                var created = new PendingIntent(kind, requestCode, new Intent(intent));
                s_all.Add(created);
                return created;
            }
        }

        // What the system does when the alarm fires.
        public void Send()
        {
            // OneShot is not acted on, so Send can be repeated, where Android cancels a one-shot
            // PendingIntent after its first send.
            var intent = new Intent(Intent);
            switch (Kind)
            {
                case PendingIntentKind.Activity: Application.Context.StartActivity(intent.AddFlags(ActivityFlags.NewTask)); break;
                case PendingIntentKind.Broadcast: AndroidHost.SendBroadcast(intent); break;
            }
        }

        internal bool SameAs(PendingIntent o) => o == this || (o.Kind == Kind && o.RequestCode == RequestCode && o.Intent.FilterEquals(Intent));
        internal static void Clear() { lock (s_all) s_all.Clear(); }
        public override string ToString() => $"PendingIntent {{ {Kind} #{RequestCode} {Intent} }}";
    }

    public enum AlarmType { RtcWakeup = 0, Rtc = 1, ElapsedRealtimeWakeup = 2, ElapsedRealtime = 3 }

    public class AlarmManager : Java.Lang.Object
    {
        public sealed class Alarm
        {
            internal Alarm(string method, AlarmType type, long triggerAtMillis, PendingIntent operation) { Method = method; Type = type; TriggerAtMillis = triggerAtMillis; Operation = operation; }
            public string Method { get; }
            public AlarmType Type { get; }
            public long TriggerAtMillis { get; }
            public PendingIntent Operation { get; }
            public override string ToString() => $"{Method} {Type} at {DateTimeOffset.FromUnixTimeMilliseconds(TriggerAtMillis):u} -> {Operation}";
        }

        readonly List<Alarm> _alarms = new List<Alarm>();

        public IReadOnlyList<Alarm> Alarms { get { lock (_alarms) return _alarms.ToList(); } }

        void Add(string method, AlarmType type, long at, PendingIntent operation)
        {
            lock (_alarms) { _alarms.RemoveAll(a => a.Operation.SameAs(operation)); _alarms.Add(new Alarm(method, type, at, operation)); }
        }

        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation) => Add(nameof(Set), type, triggerAtMillis, operation);
        public void SetExact(AlarmType type, long triggerAtMillis, PendingIntent operation) => Add(nameof(SetExact), type, triggerAtMillis, operation);
        public void SetExactAndAllowWhileIdle(AlarmType type, long triggerAtMillis, PendingIntent operation) => Add(nameof(SetExactAndAllowWhileIdle), type, triggerAtMillis, operation);
        public void Cancel(PendingIntent operation) { lock (_alarms) _alarms.RemoveAll(a => a.Operation.SameAs(operation)); }

        // The alarm goes off: it leaves the list and its PendingIntent is sent.
        public void Fire(Alarm alarm)
        {
            lock (_alarms) if (!_alarms.Remove(alarm)) return;
            alarm.Operation.Send();
        }

        // Fires every alarm due by the host clock (JavaSystem.CurrentTimeMillis), earliest first.
        public int FireDue()
        {
            // Every alarm type is compared with the wall clock here, while Android counts the
            // ElapsedRealtime types from boot. Inexact Set alarms also fire at their exact time,
            // where Android may defer and batch them.
            var due = Alarms.Where(a => a.TriggerAtMillis <= AndroidHost.Clock()).OrderBy(a => a.TriggerAtMillis).ToList();
            foreach (var a in due) Fire(a);
            return due.Count;
        }

        internal void Clear() { lock (_alarms) _alarms.Clear(); }
    }
}
