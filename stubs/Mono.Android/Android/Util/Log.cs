// Stands in for android.util.Log (logcat): entries are written to the console.
namespace Android.Util
{
    public static class Log
    {
        static int Write(string priority, string tag, string msg)
        {
            System.Console.WriteLine($"{priority}/{tag}: {msg}");
            return msg?.Length ?? 0;
        }

        public static int Info(string tag, string msg) => Write("I", tag, msg);
    }
}
