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
            var uri = new System.Uri(url);
            Html = uri.IsFile && File.Exists(uri.LocalPath) ? File.ReadAllText(uri.LocalPath) : null;
        }

        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl) => Html = data;

        public PrintDocumentAdapter CreatePrintDocumentAdapter(string documentName) => new PrintDocumentAdapter(Html);
    }
}
