// Stands in for android.app.Activity/Application/Service and the manifest attributes ([Activity], [IntentFilter], [Service]).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    public class Activity : ContextWrapper
    {
        readonly Dictionary<int, Android.Views.View> _views = new Dictionary<int, Android.Views.View>();

        public virtual Intent Intent { get; set; }
        public bool IsFinishing { get; internal set; }
        public bool IsDestroyed { get; internal set; }
        public bool IsResumed { get; internal set; }
        internal bool IsStarted;

        // The activity's views by id (what its layout would hold); tests and the Forms platform add to it.
        public IDictionary<int, Android.Views.View> Views => _views;

        /// <summary>
        /// A view of another type gives null here, where Xamarin.Android's FindViewById&lt;T&gt;
        /// throws on the cast.
        /// </summary>
        public T FindViewById<T>(int id) where T : Android.Views.View =>
            _views.TryGetValue(id, out var v) ? v as T : null;

        public virtual void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            AndroidHost.Post(() => AndroidHost.Destroy(this));
        }

        public virtual void OnBackPressed() => Finish();

        /// <summary>
        /// These callbacks need no base call here, while Android throws SuperNotCalledException
        /// when an override of OnCreate, OnStart, OnResume, OnPause, OnStop or OnDestroy skips its
        /// base.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }

        internal void PerformCreate(Bundle b) => OnCreate(b);
        internal void PerformStart(bool restart) { if (restart) OnRestart(); OnStart(); IsStarted = true; }
        internal void PerformResume() { OnResume(); IsResumed = true; }
        internal void PerformPause() { IsResumed = false; OnPause(); }
        internal void PerformStop() { IsStarted = false; OnStop(); }
        internal void PerformDestroy() { IsDestroyed = true; OnDestroy(); }
        internal void PerformNewIntent(Intent i) => OnNewIntent(i);

        public override string ToString() => GetType().FullName;
    }

    public class Application : ContextWrapper
    {
        static Application s_instance;

        internal static Application Instance => s_instance ??= new Application();
        public static Context Context => Instance;
    }

    public class Service : ContextWrapper
    {
        public virtual void OnCreate() { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public string Permission { get; set; }
    }
}
