// Stands in for android.widget.Toast: a shown toast's text goes to the console.
namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        Toast(string text) { Text = text; }

        public string Text { get; }

        public static Toast MakeText(Android.Content.Context context, string text, ToastLength duration) => new Toast(text);

        public void Show()
        {
            System.Console.WriteLine("Toast: " + Text);
        }
    }
}
