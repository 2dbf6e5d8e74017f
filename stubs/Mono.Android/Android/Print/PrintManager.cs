// Stands in for android.print's PrintManager, PrintDocumentAdapter and PrintAttributes: the print manager keeps each job it is given (its name and the HTML of the document it prints), as the device's print queue would.
using System.Collections.Generic;

namespace Android.Print
{
    public class PrintAttributes : Java.Lang.Object { }

    public class PrintDocumentAdapter : Java.Lang.Object
    {
        internal PrintDocumentAdapter(string html) { Html = html; }

        internal string Html { get; }
    }

    public class PrintManager : Java.Lang.Object
    {
        public List<(string Name, string Html)> Jobs { get; } = new List<(string, string)>();

        public void Print(string printJobName, PrintDocumentAdapter documentAdapter, PrintAttributes attributes)
        {
            lock (Jobs) Jobs.Add((printJobName, documentAdapter.Html));
        }
    }
}
