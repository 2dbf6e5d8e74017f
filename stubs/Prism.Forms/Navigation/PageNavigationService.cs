// Stands in for Prism's page navigation service (Prism.Forms), which no registry serves.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.AppModel;
using Prism.Common;
using Prism.Ioc;
using Prism.Mvvm;
using Xamarin.Forms;

namespace Prism.Navigation
{
    /// <summary>
    /// Navigates from its page (or, when it has none, from the page shown) by Prism URIs. Pages come from
    /// the container by registered name and are shown with Xamarin.Forms' own navigation: an absolute URI
    /// replaces Application.MainPage; a page after a FlyoutPage (MasterDetailPage) becomes its Detail;
    /// a page after a NavigationPage, or after a page inside one, is pushed onto it; else it is pushed
    /// modally. "../" removes one page of the NavigationPage before the next page is pushed.
    /// </summary>
    internal sealed class PageNavigationService : IPlatformNavigationService, IPageAware
    {
        private readonly PrismContainer _container;

        public PageNavigationService(IContainerProvider container)
        {
            // Prism's PageNavigationService works with any IContainerProvider, while this stub
            // accepts only its own PrismContainer and throws for any other container.
            _container = container as PrismContainer
                ?? throw new ArgumentException("The navigation service needs the Prism application's container.", nameof(container));
        }

        public Page Page { get; set; }

        /// <summary>A view (not a page) the service belongs to; its page is found when navigating.</summary>
        internal Element View { get; set; }

        internal Page BoundPage => Page ?? PageUtilities.FindPage(View);

        /// <summary>A navigation service from the container, bound to the page or to the page that will hold the view.</summary>
        internal static INavigationService Create(IContainerProvider container, Page page, Element view)
        {
            var service = container.Resolve(typeof(INavigationService));
            if (service is PageNavigationService own)
            {
                own.Page = page;
                own.View = view;
            }
            else if (service is IPageAware aware)
            {
                aware.Page = page ?? PageUtilities.FindPage(view);
            }
            return (INavigationService)service;
        }

        public Task<INavigationResult> NavigateAsync(string name)
        {
            return NavigateAsync(name, null, null, true);
        }

        public Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters)
        {
            return NavigateAsync(name, parameters, null, true);
        }

        public Task<INavigationResult> NavigateAsync(Uri uri)
        {
            return NavigateAsync(uri.OriginalString, null, null, true);
        }

        public Task<INavigationResult> NavigateAsync(Uri uri, INavigationParameters parameters)
        {
            return NavigateAsync(uri.OriginalString, parameters, null, true);
        }

        public Task<INavigationResult> GoBackAsync()
        {
            return GoBackAsync(null, null, true);
        }

        public Task<INavigationResult> GoBackAsync(INavigationParameters parameters)
        {
            return GoBackAsync(parameters, null, true);
        }

        public Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            return RunAsync("NavigateAsync(\"" + name + "\")", () => NavigateCoreAsync(name, parameters, useModalNavigation, animated));
        }

        public Task<INavigationResult> GoBackAsync(INavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            return RunAsync("GoBackAsync", () => GoBackCoreAsync(1, parameters, useModalNavigation, animated));
        }

        /// <summary>Runs a navigation; it never throws: a failure is written to the console and returned.</summary>
        private static async Task<INavigationResult> RunAsync(string what, Func<Task> navigation)
        {
            var app = Application.Current as PrismApplicationBase;
            app?.BeginNavigation();
            try
            {
                await navigation();
                return new NavigationResult();
            }
            catch (Exception ex)
            {
                Console.WriteLine("[Prism] " + what + " failed: " + ex);
                return new NavigationResult(ex);
            }
            finally
            {
                app?.EndNavigation();
            }
        }

        private async Task NavigateCoreAsync(string uri, INavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            var app = GetApplication();
            var segments = NavigationUri.Parse(uri, out var absolute);
            var before = PageUtilities.GetVisibleChain(app);
            var fromPage = before.LastOrDefault();
            var plan = new Plan();
            var index = 0;
            Cursor cursor;
            if (absolute || app.MainPage == null)
            {
                var root = AddPage(plan, segments[index++], parameters);
                if (app.MainPage != null)
                {
                    plan.Removed.Add(app.MainPage);
                    plan.Removed.AddRange(app.MainPage.Navigation.ModalStack);
                }
                plan.Actions.Add(async () =>
                {
                    // A new main page starts without modals, as the platform would show it.
                    while (app.MainPage != null && app.MainPage.Navigation.ModalStack.Count > 0)
                    {
                        await app.MainPage.Navigation.PopModalAsync(false);
                    }
                    app.MainPage = root;
                });
                cursor = new Cursor(root, null);
                useModalNavigation = null;
            }
            else
            {
                var start = BoundPage ?? fromPage;
                if (start.Parent is FlyoutPage holder && holder.Flyout == start)
                {
                    start = holder;
                }
                cursor = new Cursor(start, start.Parent as NavigationPage);
                var back = segments.TakeWhile(s => s.IsGoBack).Count();
                if (back == segments.Count)
                {
                    await GoBackCoreAsync(back, parameters, useModalNavigation, animated);
                    return;
                }
                if (back > 0)
                {
                    index = back;
                    cursor = RemoveAndPush(plan, cursor.Page, back, segments[index++], parameters, animated);
                    useModalNavigation = null;
                }
            }
            for (; index < segments.Count; index++)
            {
                var page = AddPage(plan, segments[index], parameters);
                cursor = await PlaceAsync(app, plan, cursor, page, useModalNavigation, animated);
                useModalNavigation = null;
            }

            var firstParameters = plan.Pages[0].Parameters;
            if (!await PageUtilities.CanNavigateAsync(fromPage, firstParameters))
            {
                // Prism reports a refused navigation as a NavigationException in the returned
                // result, while this stub throws an OperationCanceledException, which RunAsync
                // then returns as the result's exception.
                throw new OperationCanceledException("Navigation to '" + uri + "' was refused by " + fromPage.GetType().Name + " (IConfirmNavigation).");
            }
            foreach (var entry in plan.Pages)
            {
                PageUtilities.Invoke<INavigatingAware>(entry.Page, a => a.OnNavigatingTo(entry.Parameters));
            }
            foreach (var action in plan.Actions)
            {
                await action();
            }
            PageUtilities.UpdateVisibility(before, PageUtilities.GetVisibleChain(app));
            if (fromPage != null && !plan.Contains(fromPage))
            {
                PageUtilities.Invoke<INavigatedAware>(fromPage, a => a.OnNavigatedFrom(firstParameters));
            }
            foreach (var entry in plan.Pages)
            {
                PageUtilities.Invoke<INavigatedAware>(entry.Page, a => a.OnNavigatedTo(entry.Parameters));
            }
            DestroyRemoved(plan.Removed);
        }

        /// <summary>"../../X": pushes X onto the NavigationPage, then removes the page left and the ones below it, one per "..".</summary>
        private Cursor RemoveAndPush(Plan plan, Page current, int back, NavigationSegment segment, INavigationParameters parameters, bool animated)
        {
            var navigation = current.Parent as NavigationPage
                ?? throw new InvalidOperationException("'../' needs " + current.GetType().Name + " to be inside a NavigationPage.");
            var stack = navigation.Navigation.NavigationStack.ToList();
            var top = stack.IndexOf(current);
            if (top - back + 1 < 0)
            {
                throw new InvalidOperationException("'../' goes back " + back + " pages, but the NavigationPage holds " + (top + 1) + ".");
            }
            var removed = stack.GetRange(top - back + 1, back);
            var page = AddPage(plan, segment, parameters);
            if (page is NavigationPage || page is FlyoutPage)
            {
                throw new InvalidOperationException("'../' must be followed by a page that can be pushed onto a NavigationPage.");
            }
            plan.Removed.AddRange(removed);
            plan.Actions.Add(async () =>
            {
                await navigation.PushAsync(page, animated);
                foreach (var old in removed)
                {
                    navigation.Navigation.RemovePage(old);
                }
            });
            return new Cursor(page, navigation);
        }

        /// <summary>Puts the page after the cursor's page; changes to pages already shown wait for the plan to run.</summary>
        private static async Task<Cursor> PlaceAsync(Application app, Plan plan, Cursor cursor, Page page, bool? useModalNavigation, bool animated)
        {
            var current = cursor.Page;
            var pushable = !(page is NavigationPage) && !(page is FlyoutPage);
            if (current is FlyoutPage flyout && useModalNavigation != true && !(page is FlyoutPage))
            {
                if (!plan.Contains(flyout) && flyout.Detail != null)
                {
                    plan.Removed.Add(flyout.Detail);
                }
                await RunOrPlanAsync(plan, flyout, () =>
                {
                    flyout.Detail = page;
                    try
                    {
                        flyout.IsPresented = false;
                    }
                    catch (InvalidOperationException ex)
                    {
                        Console.WriteLine("[Prism] could not close the flyout: " + ex.Message);
                    }
                    return Task.CompletedTask;
                });
                return new Cursor(page, null);
            }
            var navigation = current as NavigationPage ?? cursor.Navigation;
            if (navigation != null && useModalNavigation != true && pushable)
            {
                var shown = !plan.Contains(navigation);
                await RunOrPlanAsync(plan, navigation, () => navigation.PushAsync(page, animated && shown));
                return new Cursor(page, navigation);
            }
            if (useModalNavigation == false && pushable)
            {
                // This stub throws here on every platform with the Android wording, while in Prism
                // the push reaches Xamarin.Forms, whose platform rejects it with its own message.
                throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
            }
            plan.Actions.Add(() => app.MainPage.Navigation.PushModalAsync(page, animated));
            return new Cursor(page, null);
        }

        private static async Task RunOrPlanAsync(Plan plan, Page container, Func<Task> change)
        {
            if (plan.Contains(container))
            {
                await change();
            }
            else
            {
                plan.Actions.Add(change);
            }
        }

        /// <summary>Goes back "levels" pages in the NavigationPage, or closes the modal that holds the page.</summary>
        private async Task GoBackCoreAsync(int levels, INavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            var app = GetApplication();
            var before = PageUtilities.GetVisibleChain(app);
            var leaving = PageUtilities.GetCurrentPage(BoundPage) ?? before.LastOrDefault()
                ?? throw new InvalidOperationException("There is no page to go back from.");
            var backParameters = NavigationParametersExtensions.ForSegment(null, parameters, NavigationMode.Back);
            var navigation = leaving.Parent as NavigationPage;
            var removed = new List<Page>();
            Func<Task> action;
            if (navigation != null && useModalNavigation != true && navigation.Navigation.NavigationStack.Count > levels)
            {
                var stack = navigation.Navigation.NavigationStack.ToList();
                leaving = stack[stack.Count - 1];
                var between = stack.GetRange(stack.Count - levels, levels - 1);
                removed.AddRange(between);
                removed.Add(leaving);
                action = async () =>
                {
                    foreach (var page in between)
                    {
                        navigation.Navigation.RemovePage(page);
                    }
                    await navigation.PopAsync(animated);
                };
            }
            else
            {
                var modal = GetModalRoot(app, leaving);
                if (modal == null || levels > 1 || useModalNavigation == false)
                {
                    throw new InvalidOperationException("There is no page to go back to from " + leaving.GetType().Name + ".");
                }
                if (modal != app.MainPage.Navigation.ModalStack.Last())
                {
                    throw new InvalidOperationException(leaving.GetType().Name + " is covered by another modal page.");
                }
                removed.Add(modal);
                action = () => app.MainPage.Navigation.PopModalAsync(animated);
            }
            if (!await PageUtilities.CanNavigateAsync(leaving, backParameters))
            {
                // As with a refused NavigateAsync, the result carries this
                // OperationCanceledException, while Prism gives a NavigationException.
                throw new OperationCanceledException("Going back was refused by " + leaving.GetType().Name + " (IConfirmNavigation).");
            }
            await action();
            var after = PageUtilities.GetVisibleChain(app);
            PageUtilities.UpdateVisibility(before, after);
            PageUtilities.Invoke<INavigatedAware>(leaving, a => a.OnNavigatedFrom(backParameters));
            PageUtilities.Invoke<INavigatedAware>(after.LastOrDefault(), a => a.OnNavigatedTo(backParameters));
            DestroyRemoved(removed);
        }

        /// <summary>Destroys the pages the navigation removed, each page and view model once.</summary>
        private static void DestroyRemoved(IEnumerable<Page> removed)
        {
            var destroyed = new HashSet<object>();
            foreach (var page in removed)
            {
                PageUtilities.Destroy(page, destroyed);
            }
        }

        private static Page GetModalRoot(Application app, Page page)
        {
            Element element = page;
            while (element?.Parent is Page parent)
            {
                element = parent;
            }
            var root = element as Page;
            return root != null && app.MainPage != null && app.MainPage.Navigation.ModalStack.Contains(root) ? root : null;
        }

        /// <summary>
        /// A page closed without the navigation service (the system back button, or Xamarin.Forms
        /// navigation called directly): the same hooks as GoBackAsync, with mode Back.
        /// </summary>
        internal static void OnPoppedBySystem(Application app, Page popped)
        {
            try
            {
                var parameters = NavigationParametersExtensions.ForSegment(null, null, NavigationMode.Back);
                var after = PageUtilities.GetVisibleChain(app);
                PageUtilities.UpdateVisibility(PageUtilities.GetChain(popped), after);
                PageUtilities.Invoke<INavigatedAware>(PageUtilities.GetCurrentPage(popped), a => a.OnNavigatedFrom(parameters));
                PageUtilities.Invoke<INavigatedAware>(after.LastOrDefault(), a => a.OnNavigatedTo(parameters));
                PageUtilities.Destroy(popped);
            }
            catch (Exception ex)
            {
                Console.WriteLine("[Prism] handling the closing of " + popped.GetType().Name + " failed: " + ex);
            }
        }

        private Page AddPage(Plan plan, NavigationSegment segment, INavigationParameters parameters)
        {
            if (segment.IsGoBack)
            {
                throw new ArgumentException("'..' may only start a relative navigation URI.");
            }
            var page = CreatePage(segment.Name);
            plan.Pages.Add(new PlannedPage(page, NavigationParametersExtensions.ForSegment(segment.Query, parameters, NavigationMode.New)));
            return page;
        }

        private Page CreatePage(string name)
        {
            var type = _container.Pages.GetPageType(name)
                ?? throw new InvalidOperationException("No page is registered for navigation as '" + name + "'; register it with RegisterForNavigation.");
            var service = Create(_container, null, null);
            var page = (Page)_container.Resolve(type, (typeof(INavigationService), service));
            if (service is IPageAware aware)
            {
                aware.Page = page;
            }
            if (ViewModelLocator.GetAutowireViewModel(page) == null)
            {
                ViewModelLocator.SetAutowireViewModel(page, true);
            }
            page.Appearing += (sender, e) => PageUtilities.Invoke<IPageLifecycleAware>(page, a => a.OnAppearing());
            page.Disappearing += (sender, e) => PageUtilities.Invoke<IPageLifecycleAware>(page, a => a.OnDisappearing());
            if (page is NavigationPage navigation)
            {
                navigation.Popped += (sender, e) =>
                {
                    if (Application.Current is PrismApplicationBase app && !app.IsNavigating)
                    {
                        OnPoppedBySystem(app, e.Page);
                    }
                };
            }
            return page;
        }

        /// <summary>
        /// The application of this service's container. Once another application has replaced it (its process
        /// ended, as when the launcher starts the app again), its services navigate no more.
        /// </summary>
        private Application GetApplication()
        {
            // Prism's service has no such check and reads the main page through its
            // IApplicationProvider.
            var app = _container.Application;
            if (app != Application.Current)
            {
                throw new InvalidOperationException("The application of this navigation service is no longer running.");
            }
            return app;
        }

        private sealed class Cursor
        {
            public Cursor(Page page, NavigationPage navigation)
            {
                Page = page;
                Navigation = navigation;
            }

            /// <summary>The page the next segment is placed after.</summary>
            public Page Page { get; }

            /// <summary>The NavigationPage that holds it, if any.</summary>
            public NavigationPage Navigation { get; }
        }

        private sealed class PlannedPage
        {
            public PlannedPage(Page page, NavigationParameters parameters)
            {
                Page = page;
                Parameters = parameters;
            }

            public Page Page { get; }

            public NavigationParameters Parameters { get; }
        }

        /// <summary>The new pages with their parameters, the changes to pages already shown, and the pages that go away.</summary>
        private sealed class Plan
        {
            public List<PlannedPage> Pages { get; } = new List<PlannedPage>();

            public List<Func<Task>> Actions { get; } = new List<Func<Task>>();

            public List<Page> Removed { get; } = new List<Page>();

            public bool Contains(Page page)
            {
                return Pages.Any(p => p.Page == page);
            }
        }
    }
}
