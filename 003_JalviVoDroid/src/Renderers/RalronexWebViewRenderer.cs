/*
 * Registered by the assembly attribute as the Android renderer for every RalronexWebView. As
 * elements change, it moves its PrintRequested handler from the old element to the new one, and
 * each request hands the native web view's print adapter to the system print service.
 */
using Android.Content;
using Android.Print;
using JalviVo.Controls;
using JalviVo.Droid.Renderers;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(RalronexWebView), typeof(RalronexWebViewRenderer))]

namespace JalviVo.Droid.Renderers
{
    /// <summary>
    /// Prints the web view's page with Android's print manager when its element asks for it.
    /// </summary>
    class RalronexWebViewRenderer : WebViewRenderer
    {
        const string PrintJobName = "JalviVo";

        public RalronexWebViewRenderer(Context context) : base(context)
        {
        }

        #region Overridden Methods 

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);

            // Unhooking the old element stops it printing through this renderer after a swap, and
            // stops it keeping the renderer alive.
            if (e.OldElement is RalronexWebView oldWebView)
            {
                oldWebView.PrintRequested -= OnPrintRequested;
            }
            if (e.NewElement is RalronexWebView webView)
            {
                webView.PrintRequested += OnPrintRequested;
            }
        }

        #endregion

        void OnPrintRequested(object sender, EventArgs e)
        {
            var printManager = (PrintManager)Context.GetSystemService(Context.PrintService);
            // Control is the native WebView; the null attributes give no preset print settings.
            printManager.Print(PrintJobName, Control.CreatePrintDocumentAdapter(PrintJobName), null);
        }
    }
}
