// The device's data folder for the stand-ins (Realm, Plugin.Settings, Xamarin.Essentials, App Center), compiled into each
// of them: JALVIVO_DATA_DIR (read on each use, as a phone's app folder can be swapped between runs) or a folder under the
// temp path; and the write-to-a-temp-file-then-replace save they use so a file is never left half written.
using System;
using System.IO;

namespace StandIns.Shared
{
    internal static class DeviceFolder
    {
        public static string Path
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("JALVIVO_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                {
                    dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "jalvivo-device");
                }
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>Writes text to path + ".tmp", then puts it in place of path (replacing it if it exists).</summary>
        public static void SaveAtomically(string path, string text)
        {
            var temp = path + ".tmp";
            File.WriteAllText(temp, text);
            if (File.Exists(path))
            {
                File.Replace(temp, path, null);
            }
            else
            {
                File.Move(temp, path);
            }
        }
    }
}
