// Stands in for Xamarin.Essentials PhoneDialer and Email: no dialer or mail app here; each request is kept for the caller to see.
// A test may make it a phone without a mail app, where ComposeAsync throws FeatureNotSupportedException as Essentials does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class PhoneDialer
    {
        public static List<string> Dialed { get; } = new List<string>();

        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
            {
                throw new ArgumentNullException(nameof(number));
            }
            lock (Dialed)
            {
                Dialed.Add(number);
            }
        }
    }

    public class EmailMessage
    {
        public List<string> To { get; set; } = new List<string>();
    }

    public static class Email
    {
        public static List<EmailMessage> Composed { get; } = new List<EmailMessage>();

        public static bool IsComposeSupported { get; set; } = true;

        public static Task ComposeAsync(string subject, string body, params string[] to)
        {
            if (!IsComposeSupported)
            {
                throw new FeatureNotSupportedException();
            }
            lock (Composed)
            {
                Composed.Add(new EmailMessage { To = (to ?? new string[0]).ToList() });
            }
            return Task.CompletedTask;
        }
    }
}
