// Stands in for android.content.Intent: action, data, component, categories, flags and extras.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        NoHistory = 0x40000000, SingleTop = 0x20000000, NewTask = 0x10000000, MultipleTask = 0x08000000,
        ClearTop = 0x04000000, ForwardResult = 0x02000000, ReorderToFront = 0x00020000, ClearTask = 0x00008000,
        GrantReadUriPermission = 0x1,
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string ExtraIntent = "android.intent.extra.INTENT";

        Bundle _extras;
        readonly List<string> _categories = new List<string>();

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, Type type) { Component = new ComponentName(packageContext, type); }
        public Intent(Intent o)
        {
            Action = o.Action; Data = o.Data; Type = o.Type; Component = o.Component; Flags = o.Flags;
            _categories.AddRange(o._categories);
            if (o._extras != null) _extras = new Bundle(o._extras);
        }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; private set; }
        public ComponentName Component { get; set; }
        public ActivityFlags Flags { get; set; }
        public ICollection<string> Categories => _categories.Count == 0 ? null : _categories.ToList();

        // As on Android: null while no extra was put, otherwise a copy.
        public Bundle Extras => _extras == null ? null : new Bundle(_extras);

        /// <summary>
        /// Data is kept here, while Android's setType clears any data set before it.
        /// </summary>
        public Intent SetType(string type) { Type = type; return this; }
        public Intent AddCategory(string category) { if (!_categories.Contains(category)) _categories.Add(category); return this; }
        public bool HasCategory(string category) => _categories.Contains(category);
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

        Intent Put(string name, object value) { (_extras ??= new Bundle()).Map[name] = value; return this; }
        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, IParcelable value) => Put(name, value);
        public Intent PutExtras(Bundle extras) { (_extras ??= new Bundle()).PutAll(extras); return this; }
        public Intent ReplaceExtras(Bundle extras) { _extras = extras == null ? null : new Bundle(extras); return this; }

        public string GetStringExtra(string name) => _extras?.GetString(name);
        public Java.Lang.Object GetParcelableExtra(string name) => _extras?.GetParcelable(name);

        public static Intent CreateChooser(Intent target, string title) =>
            new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);

        // Android's filterEquals: action, data, type, component and categories; extras don't count.
        public bool FilterEquals(Intent other) =>
            other != null && Action == other.Action && Data?.ToString() == other.Data?.ToString() && Type == other.Type
            && Equals(Component, other.Component) && _categories.OrderBy(c => c).SequenceEqual(other._categories.OrderBy(c => c));

        /// <summary>
        /// Unlike Android, which prints "(has extras)" and package/class, this prints the extras'
        /// contents and only the class name.
        /// </summary>
        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null) parts.Add("act=" + Action);
            if (_categories.Count > 0) parts.Add("cat=[" + string.Join(",", _categories) + "]");
            if (Data != null) parts.Add("dat=" + Data);
            if (Type != null) parts.Add("typ=" + Type);
            if (Flags != 0) parts.Add("flg=0x" + ((int)Flags).ToString("x"));
            if (Component != null) parts.Add("cmp=" + Component.ClassName);
            if (_extras != null) parts.Add("extras=" + _extras);
            return "Intent { " + string.Join(" ", parts) + " }";
        }
    }
}
