// Stands in for Prism.Core's IContainerRegistry: the registration side of Prism's container.
using System;

namespace Prism.Ioc
{
    /// <summary>Registers types with the container.</summary>
    public interface IContainerRegistry
    {
        IContainerRegistry RegisterInstance(Type type, object instance);

        IContainerRegistry RegisterInstance(Type type, object instance, string name);

        IContainerRegistry RegisterSingleton(Type from, Type to);

        IContainerRegistry RegisterSingleton(Type from, Type to, string name);

        IContainerRegistry Register(Type from, Type to);

        IContainerRegistry Register(Type from, Type to, string name);

        IContainerRegistry Register(Type type, Func<IContainerProvider, object> factoryMethod);
    }
}
