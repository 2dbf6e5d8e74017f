using System;
using Xamarin.Forms;

namespace JalviVo.Controls
{
    /// <summary>
    /// WebView that can be asked to print its page. Printing is done by a platform renderer that
    /// handles PrintRequested; without one, Print only records the request in PrintCount.
    /// </summary>
    public class RalronexWebView : WebView
    {
        public event EventHandler PrintRequested;

        public int PrintCount { get; private set; }

        public void Print()
        {
            PrintCount++;
            PrintRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
