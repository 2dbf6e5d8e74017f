// Stands in for Prism's logger (Prism.Core, namespace Prism.Logging), which no registry serves.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prism.Logging
{
    public interface ILogger
    {
        void Log(string message, IDictionary<string, string> properties = null);

        void Report(Exception ex, IDictionary<string, string> properties = null);
    }

    /// <summary>The default logger: writes each entry to the console and the debug output.</summary>
    public class ConsoleLogger : ILogger
    {
        public void Log(string message, IDictionary<string, string> properties = null)
        {
            Write("Log", message + Format(properties));
        }

        public void Report(Exception ex, IDictionary<string, string> properties = null)
        {
            Write("Error", ex + Format(properties));
        }

        private static string Format(IDictionary<string, string> properties)
        {
            if (properties == null || properties.Count == 0)
            {
                return string.Empty;
            }
            return " {" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}";
        }

        private static void Write(string kind, string text)
        {
            var line = "[Prism " + kind + "] " + text;
            Console.WriteLine(line);
            System.Diagnostics.Debug.WriteLine(line);
        }
    }
}
