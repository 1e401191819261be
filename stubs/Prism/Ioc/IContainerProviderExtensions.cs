// Stands in for Prism.Core's generic Resolve forms (IContainerProviderExtensions).
using System;

namespace Prism.Ioc
{
    /// <summary>The generic forms of Resolve.</summary>
    public static class IContainerProviderExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider)
            => (T)provider.Resolve(typeof(T));

        public static T Resolve<T>(this IContainerProvider provider, string name)
            => (T)provider.Resolve(typeof(T), name);

        public static T Resolve<T>(this IContainerProvider provider, params (Type Type, object Instance)[] parameters)
            => (T)provider.Resolve(typeof(T), parameters);
    }
}
