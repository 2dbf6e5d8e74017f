// Stands in for Xamarin.Essentials Browser: the "browser" fetches the page and follows its redirects; a ralronex: link goes to the app, as Android would.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode
    {
        SystemPreferred = 0,
        External = 1
    }

    public static class Browser
    {
        private static readonly HttpClient Http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

        /// <summary>Every address the browser was asked to open, in order.</summary>
        public static List<Uri> Opened { get; } = new List<Uri>();

        /// <summary>
        /// Receives links in the app's scheme (ralronex:), as Android hands them to the activity whose
        /// intent filter names the scheme. Set by the Android stand-in.
        /// </summary>
        public static Func<Uri, Task> AppLinkHandler { get; set; }

        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            return OpenAsync(new Uri(uri), launchMode);
        }

        public static async Task OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            lock (Opened)
            {
                Opened.Add(uri);
            }
            for (var hops = 0; hops < 20; hops++)
            {
                if (uri.Scheme == "ralronex")
                {
                    await OpenInAppAsync(uri);
                    return;
                }
                if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                {
                    Console.Error.WriteLine($"Browser: no app here opens {uri}");
                    return;
                }
                HttpResponseMessage response;
                try
                {
                    response = await Http.GetAsync(uri);
                }
                catch (HttpRequestException e)
                {
                    Console.Error.WriteLine($"Browser: {uri} could not be loaded: {e.Message}");
                    return;
                }
                using (response)
                {
                    var status = (int)response.StatusCode;
                    if (status < 300 || status > 399 || response.Headers.Location == null)
                    {
                        Console.WriteLine($"Browser: showing {uri} ({status})");
                        return;
                    }
                    uri = response.Headers.Location.IsAbsoluteUri ? response.Headers.Location : new Uri(uri, response.Headers.Location);
                }
            }
            Console.Error.WriteLine("Browser: too many redirects");
        }

        private static Task OpenInAppAsync(Uri link)
        {
            var handler = AppLinkHandler;
            if (handler == null)
            {
                Console.Error.WriteLine($"Browser: no activity handles {link}");
                return Task.CompletedTask;
            }
            return handler(link);
        }
    }
}
