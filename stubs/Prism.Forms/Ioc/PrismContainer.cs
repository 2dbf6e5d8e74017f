// Stands in for Prism's DryIoc container extension (Prism.DryIoc.Forms); the registrations are handed on to Microsoft.Extensions.DependencyInjection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Microsoft.Extensions.DependencyInjection;
using Prism.Navigation;

namespace Prism.Ioc
{
    /// <summary>
    /// Collects registrations and builds the Microsoft.Extensions.DependencyInjection provider on the first
    /// Resolve (again after later registrations; singletons keep their instances). Objects are built by
    /// their public constructor with the most parameters that can all be resolved; unregistered concrete
    /// classes are built the same way, as DryIoc does for Prism.
    /// </summary>
    internal sealed class PrismContainer : IContainerRegistry, IContainerProvider
    {
        /// <summary>
        /// A dependency cycle is caught only once construction nests deeper than this, and it then
        /// throws ResolutionException. DryIoc instead reports the recursive dependency when
        /// resolution first comes back to the same type.
        /// </summary>
        private const int MaxDepth = 64;
        private static readonly (Type Type, object Instance)[] NoParameters = new (Type, object)[0];

        private readonly object _gate = new object();
        private readonly Dictionary<Type, Registration> _registrations = new Dictionary<Type, Registration>();
        private IServiceProvider _provider;
        [ThreadStatic] private static int _depth;

        internal NavigationRegistry Pages { get; } = new NavigationRegistry();

        /// <summary>The application whose container this is.</summary>
        internal Xamarin.Forms.Application Application { get; set; }

        public IContainerRegistry Register(Type from, Type to)
        {
            return Add(new Registration(from, to, singleton: false));
        }

        public IContainerRegistry RegisterSingleton(Type from, Type to)
        {
            return Add(new Registration(from, to, singleton: true));
        }

        public IContainerRegistry RegisterSingleton(Type type, Func<IContainerProvider, object> factoryMethod)
        {
            return Add(new Registration(type, type, singleton: true) { Factory = factoryMethod ?? throw new ArgumentNullException(nameof(factoryMethod)) });
        }

        public IContainerRegistry RegisterInstance(Type type, object instance)
        {
            return Add(new Registration(type, instance?.GetType() ?? type, singleton: true) { Instance = instance, HasInstance = true });
        }

        public object Resolve(Type type)
        {
            return Resolve(type, NoParameters);
        }

        public object Resolve(Type type, params (Type Type, object Instance)[] parameters)
        {
            parameters = parameters ?? NoParameters;
            Registration registration;
            lock (_gate)
            {
                _registrations.TryGetValue(type, out registration);
            }
            if (registration != null)
            {
                if (parameters.Length > 0 && !registration.Singleton)
                {
                    return Construct(registration.ImplementationType, parameters);
                }
                return GetProvider().GetRequiredService(type);
            }
            if (IsConstructible(type))
            {
                return Construct(type, parameters);
            }
            throw new InvalidOperationException("Nothing is registered for " + type.FullName + ", and it is not a concrete class.");
        }

        private IContainerRegistry Add(Registration registration)
        {
            lock (_gate)
            {
                _registrations[registration.ServiceType] = registration;
                _provider = null;
            }
            return this;
        }

        private IServiceProvider GetProvider()
        {
            lock (_gate)
            {
                if (_provider == null)
                {
                    var services = new ServiceCollection();
                    foreach (var registration in _registrations.Values)
                    {
                        var r = registration;
                        if (r.Singleton)
                        {
                            services.AddSingleton(r.ServiceType, _ => GetSingleton(r));
                        }
                        else
                        {
                            services.AddTransient(r.ServiceType, _ => Construct(r.ImplementationType, NoParameters));
                        }
                    }
                    _provider = services.BuildServiceProvider();
                }
                return _provider;
            }
        }

        private object GetSingleton(Registration registration)
        {
            lock (registration)
            {
                if (!registration.HasInstance)
                {
                    registration.Instance = registration.Factory != null
                        ? registration.Factory(this)
                        : Construct(registration.ImplementationType, NoParameters);
                    registration.HasInstance = true;
                }
                return registration.Instance;
            }
        }

        private object Construct(Type type, (Type Type, object Instance)[] parameters)
        {
            if (_depth > MaxDepth)
            {
                throw new ResolutionException("Resolving " + type.FullName + " nests too deep; is there a dependency cycle?");
            }
            _depth++;
            try
            {
                string failure = null;
                var constructors = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length);
                foreach (var constructor in constructors)
                {
                    var infos = constructor.GetParameters();
                    var arguments = new object[infos.Length];
                    var resolved = true;
                    for (var i = 0; i < infos.Length && resolved; i++)
                    {
                        resolved = TryResolveParameter(infos[i], parameters, out arguments[i], out var reason);
                        if (!resolved)
                        {
                            failure = failure ?? "parameter '" + infos[i].Name + "' of type " + infos[i].ParameterType.FullName + reason;
                        }
                    }
                    if (resolved)
                    {
                        try
                        {
                            return constructor.Invoke(arguments);
                        }
                        catch (TargetInvocationException ex) when (ex.InnerException != null)
                        {
                            ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                        }
                    }
                }
                throw new ResolutionException("Cannot create " + type.FullName + ": no public constructor whose parameters can all be resolved"
                    + (failure == null ? "." : " (first unresolved: " + failure + ")."));
            }
            finally
            {
                _depth--;
            }
        }

        private bool TryResolveParameter(ParameterInfo info, (Type Type, object Instance)[] parameters, out object value, out string reason)
        {
            reason = null;
            var type = info.ParameterType;
            foreach (var parameter in parameters)
            {
                if (type.IsAssignableFrom(parameter.Type))
                {
                    value = parameter.Instance;
                    return true;
                }
            }
            bool registered;
            lock (_gate)
            {
                registered = _registrations.ContainsKey(type);
            }
            if (registered)
            {
                value = Resolve(type);
                return true;
            }
            // Views and pages are never services: NavigationPage(Page root) must not get a blank Page.
            if (IsConstructible(type) && !typeof(Xamarin.Forms.BindableObject).IsAssignableFrom(type))
            {
                try
                {
                    value = Construct(type, NoParameters);
                    return true;
                }
                catch (ResolutionException ex)
                {
                    reason = ": " + ex.Message;
                }
            }
            value = info.HasDefaultValue ? info.DefaultValue : null;
            return info.HasDefaultValue;
        }

        private static bool IsConstructible(Type type)
        {
            return type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && type != typeof(string)
                && !typeof(Delegate).IsAssignableFrom(type) && type.GetConstructors().Length > 0;
        }

        private sealed class ResolutionException : InvalidOperationException
        {
            public ResolutionException(string message)
                : base(message)
            {
            }
        }

        private sealed class Registration
        {
            public Registration(Type serviceType, Type implementationType, bool singleton)
            {
                ServiceType = serviceType ?? throw new ArgumentNullException(nameof(serviceType));
                ImplementationType = implementationType ?? throw new ArgumentNullException(nameof(implementationType));
                if (!serviceType.IsAssignableFrom(implementationType))
                {
                    throw new ArgumentException(implementationType.FullName + " is not a " + serviceType.FullName + ".");
                }
                Singleton = singleton;
            }

            public Type ServiceType { get; }

            public Type ImplementationType { get; }

            public bool Singleton { get; }

            public Func<IContainerProvider, object> Factory { get; set; }

            public object Instance { get; set; }

            public bool HasInstance { get; set; }
        }
    }
}
