using System;
using Xamarin.Forms;

namespace JalviVo.Controls
{
    /// <summary>
    /// WebView that can be asked to print its page. Printing is done by the platform renderer,
    /// which handles PrintRequested.
    /// </summary>
    public class RalronexWebView : WebView
    {
        public event EventHandler PrintRequested;

        public void Print()
        {
            PrintRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
