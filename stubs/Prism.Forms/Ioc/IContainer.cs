// Stands in for Prism's container abstractions (Prism.Core, namespace Prism.Ioc), which no registry serves.
using System;

namespace Prism.Ioc
{
    /// <summary>Where the app and the platform head register their services.</summary>
    public interface IContainerRegistry
    {
        IContainerRegistry Register(Type from, Type to);

        IContainerRegistry RegisterSingleton(Type from, Type to);

        /// <summary>One instance, made by the factory on first use.</summary>
        IContainerRegistry RegisterSingleton(Type type, Func<IContainerProvider, object> factoryMethod);

        IContainerRegistry RegisterInstance(Type type, object instance);
    }

    /// <summary>Hands out registered services; unregistered concrete classes are built from their constructors.</summary>
    public interface IContainerProvider
    {
        object Resolve(Type type);

        /// <summary>Resolves the type, giving the listed instances to constructor parameters of a matching type.</summary>
        object Resolve(Type type, params (Type Type, object Instance)[] parameters);
    }
}
