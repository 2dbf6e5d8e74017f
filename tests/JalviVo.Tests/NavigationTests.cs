/*
 * Logs the simulated phone in against the shared server, then uses Prism's navigation service to
 * open every concrete Page type in the app's Views namespace, one after another. Most pages are
 * wrapped in a NavigationPage, while two get the addresses the app itself uses for them. Every
 * navigation gets the same parameter set. Failed navigations are collected along with their
 * exceptions, and a single assertion at the end reports them all.
 */
namespace JalviVo.Tests
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Prism.Ioc;
    using Prism.Navigation;
    using Xamarin.Forms;
    using Xunit;

    /// <summary>
    /// In xUnit, tests in the same collection never run in parallel and share the collection's
    /// ServerFixture instance.
    /// </summary>
    [Collection("server")]
    public class NavigationTests
    {
        private readonly ServerFixture server;

        public NavigationTests(ServerFixture server) => this.server = server;

        [Fact]
        public async Task EveryRegisteredPageOpens()
        {
            // Logged in, so that the pages' server calls don't log the user out under the test.
            Phone.LogIn(server);
            var app = (App)Application.Current;
            var navigation = app.Container.Resolve<INavigationService>();
            // The namespace must match exactly, so page types in sub-namespaces are not opened.
            var pages = typeof(App).Assembly.GetTypes()
                .Where(t => t.Namespace == "JalviVo.Views" && typeof(Page).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => t.Name);

            // Pages that the app only opens with these addresses or parameters get them here too.
            var uris = new Dictionary<string, string>
            {
                { "MainPage", "/MainPage/NavigationPage/HomePage" },
                { "VerificationCodePage", "/NavigationPage/VerificationCodePage?Token=t&KeepMeLoggedIn=True&PhoneNumber=09120000000" }
            };
            // One set serves every page, so each page finds whichever of these keys it reads.
            var parameters = new NavigationParameters
            {
                { "fromDate", System.DateTime.Today.AddDays(-7) },
                { "toDate", System.DateTime.Today },
                { "htmlFilePath", "notebook.html" },
                { "Article", new JalviVo.Models.Knowledge { Title = "مقاله", Contents = "<p>متن</p>" } }
            };

            // Collecting failures instead of asserting inside the loop lets one run list every
            // page that fails, one per line.
            var failures = new List<string>();
            foreach (var page in pages)
            {
                // For example, "HomePage" becomes "/NavigationPage/HomePage". The leading slash
                // makes Prism navigate absolutely, replacing the stack each time.
                var uri = uris.TryGetValue(page, out var special) ? special : $"/NavigationPage/{page}";
                var result = await navigation.NavigateAsync(uri, parameters);
                // NavigateAsync reports a failure through its result rather than by throwing.
                if (!result.Success)
                {
                    failures.Add($"{page}: {result.Exception}");
                }
            }

            Assert.True(failures.Count == 0, string.Join("\n", failures));
        }
    }
}
