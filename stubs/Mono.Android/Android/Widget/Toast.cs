// Stands in for android.widget.Toast: a shown toast's text goes to AndroidHost.Toasts and the console.
namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        Toast(string text, ToastLength duration) { Text = text; Duration = duration; }

        public string Text { get; }
        public ToastLength Duration { get; }

        public static Toast MakeText(Android.Content.Context context, string text, ToastLength duration) => new Toast(text, duration);

        public void Show()
        {
            lock (Android.App.AndroidHost.Toasts) Android.App.AndroidHost.Toasts.Add(Text);
            System.Console.WriteLine("Toast: " + Text);
        }
    }
}
