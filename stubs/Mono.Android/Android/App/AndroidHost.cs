// Stands in for the Android system around the app: the activity stack, intent resolution, broadcasts, system services and the main looper.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Auth.Api.Phone;
using Android.Gms.Common.Apis;

namespace Android.App
{
    public static class AndroidHost
    {
        static readonly List<Activity> s_stack = new List<Activity>();
        static readonly Queue<Action> s_queue = new Queue<Action>();
        static readonly ConcurrentDictionary<Assembly, bool> s_isPackage = new ConcurrentDictionary<Assembly, bool>();
        static readonly ConcurrentDictionary<Assembly, Type[]> s_packageTypes = new ConcurrentDictionary<Assembly, Type[]>();
        static bool s_draining;
        static bool s_smsListening;
        static readonly System.Threading.AsyncLocal<int> s_process = new System.Threading.AsyncLocal<int>();
        static int s_processes;

        public static string PackageName { get; set; } = "com.FendaZa.JalviVo";

        // The stand-in device's data folder (JALVIVO_DATA_DIR, else a folder under the temp folder).
        public static string DataDirectory =>
            System.Environment.GetEnvironmentVariable("JALVIVO_DATA_DIR") ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "jalvivo-device");

        public static Func<long> Clock { get; set; } = DefaultClock;
        static long DefaultClock() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        public static AlarmManager AlarmManager { get; } = new AlarmManager();
        public static Job.JobScheduler JobScheduler { get; } = new Job.JobScheduler();
        public static NotificationManager NotificationManager { get; } = new NotificationManager();
        public static Android.Print.PrintManager PrintManager { get; } = new Android.Print.PrintManager();

        // What happened, in order.
        public static readonly List<Intent> StartedActivities = new List<Intent>();
        public static readonly List<int> KilledProcesses = new List<int>();

        public static Activity CurrentActivity { get { lock (s_stack) return s_stack.LastOrDefault(); } }
        public static IReadOnlyList<Activity> Activities { get { lock (s_stack) return s_stack.ToList(); } }

        // Runs the action on the "main looper": at once, or after the callback that is running now returns.
        public static void Post(Action action)
        {
            lock (s_queue)
            {
                s_queue.Enqueue(action);
                if (s_draining) return;
                s_draining = true;
            }
            while (true)
            {
                Action next;
                lock (s_queue)
                {
                    if (s_queue.Count == 0) { s_draining = false; return; }
                    next = s_queue.Dequeue();
                }
                try { next(); }
                catch { lock (s_queue) s_draining = false; throw; }
            }
        }

        public static Activity Launch(Type activityType, Intent intent = null)
        {
            intent ??= new Intent();
            intent.Component ??= new ComponentName(Application.Context, activityType);
            return Start(intent);
        }

        // Starts the activity marked MainLauncher, as the home screen does.
        public static Activity LaunchMainLauncher(Assembly assembly = null)
        {
            var type = (assembly?.GetTypes() ?? PackageTypes()).FirstOrDefault(IsMainLauncher)
                ?? throw new InvalidOperationException("No activity has MainLauncher = true.");
            var intent = new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher).AddFlags(ActivityFlags.NewTask);
            return Launch(type, intent);
        }

        // Opens a link as a browser does: a VIEW intent to the activity whose IntentFilter names the scheme.
        public static Activity OpenLink(string url) =>
            Start(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)).AddCategory(Intent.CategoryBrowsable).AddFlags(ActivityFlags.NewTask));

        public static void PressBack() => Post(() => CurrentActivity?.OnBackPressed());

        // Records the intent, then starts a copy of it on the main looper (the activity, or null while another callback runs).
        static Activity Start(Intent intent)
        {
            lock (StartedActivities) StartedActivities.Add(intent);
            var copy = new Intent(intent);
            Activity result = null;
            Post(() => result = StartCore(copy));
            return result;
        }

        internal static void StartActivity(Context context, Intent intent) => Start(intent);

        static Activity StartCore(Intent intent)
        {
            var type = intent.Component?.Type ?? ResolveActivity(intent);
            if (type == null) return null;
            var mode = type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode ?? LaunchMode.Multiple;
            var top = CurrentActivity;
            Activity existing = null;
            // One stack stands for every task: NewTask, MultipleTask and task affinity are not
            // looked at, so a SingleTask or SingleInstance activity never gets a task of its own,
            // as it would on Android.
            if (top != null && top.GetType() == type && (mode != LaunchMode.Multiple || intent.Flags.HasFlag(ActivityFlags.SingleTop)))
                existing = top;
            else if (mode >= LaunchMode.SingleTask || intent.Flags.HasFlag(ActivityFlags.ClearTop))
                lock (s_stack) existing = s_stack.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
            if (existing != null)
            {
                foreach (var above in Activities.SkipWhile(a => a != existing).Skip(1).Reverse())
                {
                    above.IsFinishing = true;
                    if (above.IsResumed) above.PerformPause();
                    if (above.IsStarted) above.PerformStop();
                    above.PerformDestroy();
                    lock (s_stack) s_stack.Remove(above);
                }
                if (existing.IsResumed) existing.PerformPause();
                existing.PerformNewIntent(intent);
                Resume(existing);
                return existing;
            }
            if (top != null && top.IsResumed) top.PerformPause();
            var activity = (Activity)Activator.CreateInstance(type, true);
            activity.Intent = intent;
            lock (s_stack) s_stack.Add(activity);
            activity.PerformCreate(null);
            if (!activity.IsFinishing)
            {
                activity.PerformStart(false);
                activity.PerformResume();
            }
            if (top != null && top.IsStarted && !activity.IsFinishing) top.PerformStop();
            return activity;
        }

        static void Resume(Activity a)
        {
            if (!a.IsStarted) a.PerformStart(true);
            if (!a.IsResumed) a.PerformResume();
        }

        internal static void Destroy(Activity a)
        {
            if (a.IsDestroyed) return;
            bool wasTop = a == CurrentActivity;
            if (a.IsResumed) a.PerformPause();
            lock (s_stack) s_stack.Remove(a);
            if (wasTop && CurrentActivity is Activity previous) Resume(previous);
            if (a.IsStarted) a.PerformStop();
            a.PerformDestroy();
        }

        static Type ResolveActivity(Intent intent)
        {
            // Implicit intents get no CATEGORY_DEFAULT here, while Android adds it when starting
            // an activity, so here a filter without DEFAULT still matches. When several activities
            // match, the first type found is started, where Android would show a chooser.
            if (intent.Action == Intent.ActionMain && intent.HasCategory(Intent.CategoryLauncher))
                return PackageTypes().FirstOrDefault(IsMainLauncher);
            return PackageTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t)
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => Matches(f, intent)));
        }

        static bool Matches(IntentFilterAttribute f, Intent intent) =>
            f.Actions?.Contains(intent.Action) == true
            && (f.DataScheme == null ? intent.Data == null : intent.Data?.Scheme == f.DataScheme)
            && (intent.Categories ?? new string[0]).All(c => f.Categories?.Contains(c) == true);

        static bool IsMainLauncher(Type t) => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true;

        // Types of the loaded assemblies that are built against this Android (the app's "package"); each assembly's are looked up once.
        internal static IEnumerable<Type> PackageTypes() =>
            AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => s_isPackage.GetOrAdd(a, x => !x.IsDynamic && x.GetReferencedAssemblies().Any(r => r.Name == "Mono.Android")))
                .SelectMany(a => s_packageTypes.GetOrAdd(a, LoadPackageTypes));

        static Type[] LoadPackageTypes(Assembly a)
        {
            IEnumerable<Type> types;
            try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null); }
            return types.Where(t => !t.IsAbstract).ToArray();
        }

        public static void SendBroadcast(Intent intent)
        {
            Post(() =>
            {
                var receivers = new List<BroadcastReceiver>();
                if (intent.Component != null)
                    receivers.Add((BroadcastReceiver)Activator.CreateInstance(intent.Component.Type, true));
                else
                {
                    receivers.AddRange(PackageTypes()
                        .Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && t.GetCustomAttribute<BroadcastReceiverAttribute>()?.Enabled != false
                            && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions?.Contains(intent.Action) == true))
                        .Select(t => (BroadcastReceiver)Activator.CreateInstance(t, true)));
                }
                foreach (var r in receivers) r.OnReceive(Application.Context, new Intent(intent));
            });
        }

        // On the main looper: creates the service, runs its OnCreate, then starts it.
        internal static void RunService<TService>(Type serviceType, Action<TService> start) where TService : Service
        {
            Post(() =>
            {
                var service = (TService)Activator.CreateInstance(serviceType, true);
                service.OnCreate();
                start(service);
            });
        }

        internal static Java.Lang.Object GetSystemService(string name) => name switch
        {
            Context.AlarmService => AlarmManager,
            Context.JobSchedulerService => JobScheduler,
            Context.NotificationService => NotificationManager,
            Context.PrintService => PrintManager,
            _ => null,
        };

        internal static void SmsRetrieverStarted() { s_smsListening = true; }

        // An SMS reaches the phone: a started SMS retriever broadcasts it to the app (once), as Play services does.
        public static bool DeliverSms(string message) => SmsBroadcast(CommonStatusCodes.Success, message);

        static bool SmsBroadcast(int status, string message)
        {
            // Listening has no time limit here, while Play services ends the retriever after five
            // minutes with a timeout status.
            if (!s_smsListening) return false;
            s_smsListening = false;
            var intent = new Intent(SmsRetriever.SmsRetrievedAction).PutExtra(SmsRetriever.ExtraStatus, new Statuses(status));
            if (message != null) intent.PutExtra(SmsRetriever.ExtraSmsMessage, message);
            SendBroadcast(intent);
            return true;
        }

        // Whether the caller's work began in an app process that Reset has since ended: on a device it would run no more.
        internal static bool InEndedProcess => s_process.Value != s_processes;

        // Back to a freshly booted device (for tests that start the app again in one process).
        public static void Reset()
        {
            s_process.Value = ++s_processes;
            lock (s_stack) s_stack.Clear();
            Xamarin.Forms.Forms.TimerSpeed = 1;
            Xamarin.Forms.Platform.Android.AndroidPlatformServices.StopTimers();
            lock (s_queue) { s_queue.Clear(); s_draining = false; }
            StartedActivities.Clear(); KilledProcesses.Clear();
            s_smsListening = false;
            Clock = DefaultClock;
            Android.OS.Build.VERSION.SdkInt = Android.OS.BuildVersionCodes.P;
            AlarmManager.Clear(); NotificationManager.Clear();
            lock (PrintManager.Jobs) PrintManager.Jobs.Clear();
            PendingIntent.Clear();
            Xamarin.Essentials.Platform.Initialized = false;
            Xamarin.Forms.Platform.Android.FormsPlatform.Reset();
            Xamarin.Forms.Platform.Android.Dialogs.Reset();
        }
    }
}
