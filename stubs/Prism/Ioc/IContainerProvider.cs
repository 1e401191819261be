// Stands in for Prism.Core's IContainerProvider: the resolving side of Prism's container.
using System;

namespace Prism.Ioc
{
    /// <summary>Resolves types from the container.</summary>
    public interface IContainerProvider
    {
        object Resolve(Type type);

        object Resolve(Type type, string name);

        /// <summary>
        /// Resolves the type; each given instance is used for parameters of its type, in the type
        /// and in its dependencies.
        /// </summary>
        object Resolve(Type type, params (Type Type, object Instance)[] parameters);
    }
}
