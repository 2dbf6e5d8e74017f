// Stands in for Prism's navigation extension methods (Prism.Forms, namespace Prism.Navigation), which no registry serves.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Common;
using Xamarin.Forms;

namespace Prism.Navigation
{
    public static class INavigationServiceExtensions
    {
        public static Task<INavigationResult> NavigateAsync(this INavigationService navigationService, string name,
            INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
        {
            if (navigationService is IPlatformNavigationService platform)
            {
                return platform.NavigateAsync(name, parameters, useModalNavigation, animated);
            }
            // For a service that is not an IPlatformNavigationService this stub drops the modal
            // and animation arguments, whereas Prism's extension casts the service to
            // IPlatformNavigationService, so such a service fails there.
            return navigationService.NavigateAsync(name, parameters);
        }

        /// <summary>
        /// The path from the app's main page to the service's page, e.g. "/MainPage/NavigationPage/HomePage";
        /// the first page of each modal carries "?useModalNavigation=true".
        /// </summary>
        public static string GetNavigationUriPath(this INavigationService navigationService)
        {
            var app = Application.Current;
            if (app?.MainPage == null)
            {
                return "/";
            }
            var target = (navigationService as PageNavigationService)?.BoundPage ?? (navigationService as IPageAware)?.Page;
            var registry = (app as PrismApplicationBase)?.Registry;
            var segments = new List<string>();
            var roots = new[] { app.MainPage }.Concat(app.MainPage.Navigation.ModalStack);
            var modal = false;
            foreach (var root in roots)
            {
                var first = true;
                foreach (var page in PageUtilities.GetPagesInOrder(root))
                {
                    var name = registry?.GetName(page.GetType()) ?? page.GetType().Name;
                    segments.Add(modal && first ? name + "?useModalNavigation=true" : name);
                    first = false;
                    if (page == target)
                    {
                        return "/" + string.Join("/", segments);
                    }
                }
                modal = true;
            }
            return "/" + string.Join("/", segments);
        }
    }
}
