// Stands in for Prism's application base (Prism.Forms), which no registry serves.
using System.Threading;
using Prism.AppModel;
using Prism.Common;
using Prism.Ioc;
using Prism.Logging;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace Prism
{
    /// <summary>
    /// Builds the container, registers Prism's services, then the platform head's (IPlatformInitializer)
    /// and the app's (RegisterTypes), and starts the app (OnInitialized).
    /// </summary>
    public abstract class PrismApplicationBase : Application
    {
        private readonly PrismContainer _container = new PrismContainer();
        private int _navigations;

        protected PrismApplicationBase(IPlatformInitializer initializer = null)
        {
            _container.Application = this;
            ModalPopped += (sender, e) =>
            {
                if (!IsNavigating)
                {
                    PageNavigationService.OnPoppedBySystem(this, e.Modal);
                }
            };
            RegisterRequiredTypes(_container);
            initializer?.RegisterTypes(_container);
            RegisterTypes(_container);
            NavigationService = PageNavigationService.Create(_container, null, null);
            OnInitialized();
        }

        public IContainerProvider Container => _container;

        /// <summary>Navigates from the page shown (or sets the first main page).</summary>
        protected INavigationService NavigationService { get; set; }

        internal NavigationRegistry Registry => _container.Pages;

        /// <summary>True while the navigation service changes pages, so pages it closes are not taken for the system back button.</summary>
        internal bool IsNavigating => Volatile.Read(ref _navigations) > 0;

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();

        protected override void OnResume()
        {
            base.OnResume();
            PageUtilities.Invoke<IApplicationLifecycleAware>(PageUtilities.GetCurrentPage(this), a => a.OnResume());
        }

        protected override void OnSleep()
        {
            base.OnSleep();
            PageUtilities.Invoke<IApplicationLifecycleAware>(PageUtilities.GetCurrentPage(this), a => a.OnSleep());
        }

        internal void BeginNavigation()
        {
            Interlocked.Increment(ref _navigations);
        }

        internal void EndNavigation()
        {
            Interlocked.Decrement(ref _navigations);
        }

        private static void RegisterRequiredTypes(IContainerRegistry registry)
        {
            registry.RegisterInstance(typeof(IContainerProvider), registry);
            registry.RegisterInstance(typeof(IContainerRegistry), registry);
            registry.Register(typeof(INavigationService), typeof(PageNavigationService));
            registry.RegisterSingleton(typeof(IPageDialogService), typeof(PageDialogService));
            registry.RegisterSingleton(typeof(IDeviceService), typeof(DeviceService));
            registry.RegisterSingleton(typeof(ILogger), typeof(ConsoleLogger));
        }
    }
}
