// Stands in for the phone's app data folder: JALVIVO_DATA_DIR (read on each use) or a folder under the temp path.
using System;
using System.IO;

namespace Plugin.Settings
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
    }
}
