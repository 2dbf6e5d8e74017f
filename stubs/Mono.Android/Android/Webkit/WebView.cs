// Stands in for android.webkit.WebView: it holds the HTML of the page it loads (a file URL is read from the device's storage) and prints it.
using System.IO;
using Android.Print;

namespace Android.Webkit
{
    public class WebView : Android.Views.View
    {
        public WebView(Android.Content.Context context) : base(context) { }

        internal string Html { get; private set; }

        public void LoadUrl(string url)
        {
            Html = System.Uri.TryCreate(url, System.UriKind.Absolute, out var uri) && uri.IsFile && File.Exists(uri.LocalPath)
                ? File.ReadAllText(uri.LocalPath) : null;
        }

        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl) => Html = data;

        public PrintDocumentAdapter CreatePrintDocumentAdapter(string documentName) => new PrintDocumentAdapter(Html);
    }
}
