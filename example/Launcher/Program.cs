// Plays the Android system: launches the activity marked MainLauncher through the Android stand-in,
// prints each page the app shows (type and title) and each dialog, and keeps the app running until
// its input ends. A line of input answers the open dialog with the button it names.
using System;
using System.IO;
using System.Text;
using Android.App;
using Xamarin.Forms.Platform.Android;

Console.OutputEncoding = Encoding.UTF8;

// The settings that point the app at this machine: the server replacement and a data folder.
Environment.SetEnvironmentVariable("JALVIVO_SERVER_URL",
    Environment.GetEnvironmentVariable("JALVIVO_SERVER_URL") ?? "http://127.0.0.1:5080/");
Environment.SetEnvironmentVariable("JALVIVO_DATA_DIR",
    Environment.GetEnvironmentVariable("JALVIVO_DATA_DIR") ?? Path.Combine(Path.GetTempPath(), "jalvivo-launcher"));

FormsPlatform.PageShown += page => Console.WriteLine($"page: {page.GetType().Name} \"{page.Title}\"");
Dialogs.Opened += dialog => Console.WriteLine($"dialog: {dialog}");

AndroidHost.LaunchMainLauncher(typeof(JalviVo.Droid.SplashActivity).Assembly);

string line;
while ((line = Console.ReadLine()) != null)
{
    var open = Dialogs.Open;
    if (open.Count > 0)
    {
        open[open.Count - 1].Tap(line.Trim());
    }
}
