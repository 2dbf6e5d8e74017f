// Stands in for android.util.Log (logcat): entries are kept in AndroidHost.LogEntries and written to the console.
namespace Android.Util
{
    public static class Log
    {
        static int Write(string priority, string tag, string msg)
        {
            lock (Android.App.AndroidHost.LogEntries) Android.App.AndroidHost.LogEntries.Add((priority, tag, msg));
            System.Console.WriteLine($"{priority}/{tag}: {msg}");
            return msg?.Length ?? 0;
        }

        public static int Verbose(string tag, string msg) => Write("V", tag, msg);
        public static int Debug(string tag, string msg) => Write("D", tag, msg);
        public static int Info(string tag, string msg) => Write("I", tag, msg);
        public static int Warn(string tag, string msg) => Write("W", tag, msg);
        public static int Error(string tag, string msg) => Write("E", tag, msg);
    }
}
