// Stands in for Prism's page helpers (Prism.Forms, namespace Prism.Common), which no registry serves.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.AppModel;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.Common
{
    internal static class PageUtilities
    {
        /// <summary>The page shown on top: the last modal, or else the main page.</summary>
        public static Page GetTopRoot(Application app)
        {
            var main = app?.MainPage;
            return main?.Navigation.ModalStack.LastOrDefault() ?? main;
        }

        /// <summary>The shown pages from the top root down to the page the user sees (Detail, current page of a NavigationPage or tab).</summary>
        public static List<Page> GetVisibleChain(Application app)
        {
            return GetChain(GetTopRoot(app));
        }

        /// <summary>The page and the pages it shows inside it, down to the one the user sees.</summary>
        public static List<Page> GetChain(Page page)
        {
            var chain = new List<Page>();
            while (page != null)
            {
                chain.Add(page);
                page = GetShownChild(page);
            }
            return chain;
        }

        public static Page GetCurrentPage(Application app)
        {
            return GetVisibleChain(app).LastOrDefault();
        }

        /// <summary>The page the user sees inside a container page (the page itself when it is not one).</summary>
        public static Page GetCurrentPage(Page page)
        {
            return GetChain(page).LastOrDefault();
        }

        private static Page GetShownChild(Page page)
        {
            switch (page)
            {
                case FlyoutPage flyout:
                    return flyout.Detail;
                case NavigationPage navigation:
                    return navigation.CurrentPage;
                case MultiPage<Page> tabs:
                    return tabs.CurrentPage;
                default:
                    return null;
            }
        }

        /// <summary>The page and the pages it holds, in the order a navigation URI names them.</summary>
        public static IEnumerable<Page> GetPagesInOrder(Page page)
        {
            if (page == null)
            {
                yield break;
            }
            yield return page;
            IEnumerable<Page> children;
            switch (page)
            {
                case FlyoutPage flyout:
                    children = GetPagesInOrder(flyout.Detail);
                    break;
                case NavigationPage navigation:
                    children = navigation.Navigation.NavigationStack.SelectMany(GetPagesInOrder);
                    break;
                case MultiPage<Page> tabs:
                    children = tabs.Children.SelectMany(GetPagesInOrder);
                    break;
                default:
                    children = Enumerable.Empty<Page>();
                    break;
            }
            foreach (var child in children)
            {
                yield return child;
            }
        }

        /// <summary>The page that holds the element, found through its parents.</summary>
        public static Page FindPage(Element element)
        {
            while (element != null && !(element is Page))
            {
                element = element.Parent;
            }
            return element as Page;
        }

        /// <summary>
        /// The page and its view model: its own BindingContext, not one inherited from the page that
        /// holds it (a page without a view model must not pass its hooks to its parent's).
        /// </summary>
        public static IEnumerable<object> ViewAndViewModel(Page page)
        {
            if (page == null)
            {
                yield break;
            }
            yield return page;
            var context = page.BindingContext;
            if (context != null && !ReferenceEquals(context, page) && page.IsSet(BindableObject.BindingContextProperty))
            {
                yield return context;
            }
        }

        public static void Invoke<T>(Page page, Action<T> action) where T : class
        {
            foreach (var target in ViewAndViewModel(page).ToList())
            {
                if (target is T aware)
                {
                    action(aware);
                }
            }
        }

        public static async Task<bool> CanNavigateAsync(Page page, INavigationParameters parameters)
        {
            foreach (var target in ViewAndViewModel(page).ToList())
            {
                if (target is IConfirmNavigationAsync confirmAsync)
                {
                    if (!await confirmAsync.CanNavigateAsync(parameters))
                    {
                        return false;
                    }
                }
                else if (target is IConfirmNavigation confirm && !confirm.CanNavigate(parameters))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Sends Disappearing to the pages no longer shown and Appearing to the shown ones, and sets IsActive.</summary>
        public static void UpdateVisibility(IList<Page> before, IList<Page> after)
        {
            foreach (var page in before.Reverse().Where(p => !after.Contains(p)))
            {
                Safely(page, "Disappearing", p => p.SendDisappearing());
                Invoke<IActiveAware>(page, a => a.IsActive = false);
            }
            foreach (var page in after)
            {
                Safely(page, "Appearing", p => p.SendAppearing());
                Invoke<IActiveAware>(page, a => a.IsActive = true);
            }
        }

        /// <summary>Tells the page, what it holds and their view models that they are gone (IDestructible), then unbinds them.</summary>
        public static void Destroy(Page page, HashSet<object> destroyed = null)
        {
            destroyed = destroyed ?? new HashSet<object>();
            if (page == null || !destroyed.Add(page))
            {
                return;
            }
            foreach (var child in GetPagesInOrder(page).Skip(1).Reverse().ToList())
            {
                Destroy(child, destroyed);
            }
            if (page is FlyoutPage flyout)
            {
                Destroy(flyout.Flyout, destroyed);
            }
            foreach (var target in ViewAndViewModel(page).ToList())
            {
                if (destroyed.Add(target) || ReferenceEquals(target, page))
                {
                    (target as IDestructible)?.Destroy();
                }
            }
            Safely(page, "unbinding", p =>
            {
                p.Behaviors.Clear();
                p.BindingContext = null;
            });
        }

        private static void Safely(Page page, string what, Action<Page> action)
        {
            try
            {
                action(page);
            }
            catch (Exception ex)
            {
                Console.WriteLine("[Prism] " + what + " of " + page.GetType().Name + " failed: " + ex);
            }
        }
    }
}
