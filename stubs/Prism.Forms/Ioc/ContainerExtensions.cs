// Stands in for Prism's generic container and navigation registration helpers (Prism.Core, Prism.Forms), which no registry serves.
using System;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.Ioc
{
    public static class ContainerRegistryExtensions
    {
        public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom
        {
            return registry.Register(typeof(TFrom), typeof(TTo));
        }

        public static IContainerRegistry Register<T>(this IContainerRegistry registry)
        {
            return registry.Register(typeof(T), typeof(T));
        }

        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom
        {
            return registry.RegisterSingleton(typeof(TFrom), typeof(TTo));
        }

        public static IContainerRegistry RegisterSingleton<T>(this IContainerRegistry registry)
        {
            return registry.RegisterSingleton(typeof(T), typeof(T));
        }

        public static IContainerRegistry RegisterSingleton<T>(this IContainerRegistry registry, Func<IContainerProvider, object> factoryMethod)
        {
            return registry.RegisterSingleton(typeof(T), factoryMethod);
        }

        public static IContainerRegistry RegisterInstance<T>(this IContainerRegistry registry, T instance)
        {
            return registry.RegisterInstance(typeof(T), instance);
        }

        /// <summary>Makes the page reachable by name (default: its type name) in navigation URIs.</summary>
        public static IContainerRegistry RegisterForNavigation<TView>(this IContainerRegistry registry, string name = null) where TView : Page
        {
            return RegisterForNavigation(registry, typeof(TView), null, name);
        }

        /// <summary>As above, and binds the page to the given view model instead of the naming convention.</summary>
        public static IContainerRegistry RegisterForNavigation<TView, TViewModel>(this IContainerRegistry registry, string name = null)
            where TView : Page
            where TViewModel : class
        {
            return RegisterForNavigation(registry, typeof(TView), typeof(TViewModel), name);
        }

        private static IContainerRegistry RegisterForNavigation(IContainerRegistry registry, Type view, Type viewModel, string name)
        {
            // Prism accepts any IContainerRegistry and registers the page with that container;
            // this stub works only with its own container and throws NotSupportedException for any
            // other registry.
            if (!(registry is PrismContainer container))
            {
                throw new NotSupportedException("RegisterForNavigation needs the registry the Prism application hands to RegisterTypes.");
            }
            container.Pages.Register(string.IsNullOrEmpty(name) ? view.Name : name, view, viewModel);
            return registry.Register(view, view);
        }
    }

    public static class ContainerProviderExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider)
        {
            return (T)provider.Resolve(typeof(T));
        }

        public static T Resolve<T>(this IContainerProvider provider, params (Type Type, object Instance)[] parameters)
        {
            return (T)provider.Resolve(typeof(T), parameters);
        }
    }
}
