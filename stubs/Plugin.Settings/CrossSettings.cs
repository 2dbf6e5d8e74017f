// Stands in for Xam.Plugins.Settings' CrossSettings and ISettings: string settings in a JSON file in the device's data folder.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;
using StandIns.Shared;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
        bool Contains(string key, string fileName = null);
        void Remove(string key, string fileName = null);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();
    }

    /// <summary>
    /// Each call reads the file ("settings.json", or fileName + ".json") from the data folder as it is
    /// now, so a changed folder gives a fresh store; changes are written back at once.
    /// </summary>
    internal sealed class FileSettings : ISettings
    {
        private static readonly object Gate = new object();

        public string GetValueOrDefault(string key, string defaultValue, string fileName = null)
        {
            return Read(fileName).TryGetValue(key, out var value) ? value : defaultValue;
        }

        public bool AddOrUpdateValue(string key, string value, string fileName = null)
        {
            lock (Gate)
            {
                var values = Read(fileName);
                values[key] = value;
                Save(fileName, values);
                return true;
            }
        }

        public bool Contains(string key, string fileName = null)
        {
            return Read(fileName).ContainsKey(key);
        }

        public void Remove(string key, string fileName = null)
        {
            lock (Gate)
            {
                var values = Read(fileName);
                if (values.Remove(key))
                {
                    Save(fileName, values);
                }
            }
        }

        private static string PathOf(string fileName) => Path.Combine(DeviceFolder.Path, (fileName ?? "settings") + ".json");

        private static Dictionary<string, string> Read(string fileName)
        {
            lock (Gate)
            {
                var path = PathOf(fileName);
                return File.Exists(path)
                    ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                    : new Dictionary<string, string>();
            }
        }

        private static void Save(string fileName, Dictionary<string, string> values)
        {
            DeviceFolder.SaveAtomically(PathOf(fileName), JsonConvert.SerializeObject(values, Formatting.Indented));
        }
    }
}
