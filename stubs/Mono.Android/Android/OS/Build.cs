// Stands in for android.os.Build, Environment and Process: the device's version, storage and process.
using System.Collections.Generic;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Base = 1, IceCreamSandwich = 14, JellyBean = 16, Kitkat = 19, Lollipop = 21,
        M = 23, N = 24, O = 26, OMr1 = 27, P = 28, Q = 29, R = 30,
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.P;
        }
    }

    public static class Environment
    {
        public static Java.IO.File ExternalStorageDirectory =>
            new Java.IO.File(System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Android.App.AndroidHost.DataDirectory, "external")).FullName);
    }

    public static class Process
    {
        public static int MyPid() => System.Environment.ProcessId;

        // Records the kill instead of ending the host process.
        public static void KillProcess(int pid)
        {
            lock (Android.App.AndroidHost.KilledProcesses) Android.App.AndroidHost.KilledProcesses.Add(pid);
        }
    }
}
