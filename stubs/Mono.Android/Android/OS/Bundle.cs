// Stands in for android.os.BaseBundle/Bundle/PersistableBundle and IParcelable: key/value maps.
using System.Collections.Generic;
using System.Linq;

namespace Android.OS
{
    public interface IParcelable { }

    public abstract class BaseBundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Map = new Dictionary<string, object>();

        public void PutLong(string key, long value) => Map[key] = value;
        public void PutString(string key, string value) => Map[key] = value;

        public string GetString(string key) => Map.TryGetValue(key, out var v) ? v as string : null;
        public int GetInt(string key, int defaultValue = 0) => Map.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public long GetLong(string key, long defaultValue = 0) => Map.TryGetValue(key, out var v) && v is long l ? l : defaultValue;

        internal object RawGet(string key) => Map.TryGetValue(key, out var v) ? v : null;

        public override string ToString() =>
            GetType().Name + "[{" + string.Join(", ", Map.Select(p => p.Key + "=" + p.Value)) + "}]";
    }

    public class Bundle : BaseBundle, IParcelable
    {
        public Bundle() { }
        public Bundle(Bundle other) { PutAll(other); }

        public void PutAll(Bundle other)
        {
            foreach (var p in other.Map) Map[p.Key] = p.Value;
        }

        /// <summary>
        /// PutLong and PutString store plain .NET values, so Get returns null for them here, while
        /// Xamarin.Android hands such values back as Java objects.
        /// </summary>
        public Java.Lang.Object Get(string key) => RawGet(key) as Java.Lang.Object;
        public Java.Lang.Object GetParcelable(string key) => RawGet(key) as Java.Lang.Object;
    }

    public sealed class PersistableBundle : BaseBundle
    {
        public PersistableBundle() { }
    }
}
