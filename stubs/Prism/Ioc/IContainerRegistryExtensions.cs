// Stands in for Prism.Core's generic registration forms (IContainerRegistryExtensions).
using System;

namespace Prism.Ioc
{
    /// <summary>The generic forms of the registration methods.</summary>
    public static class IContainerRegistryExtensions
    {
        public static IContainerRegistry RegisterInstance<TInterface>(this IContainerRegistry containerRegistry, TInterface instance)
            => containerRegistry.RegisterInstance(typeof(TInterface), instance);

        public static IContainerRegistry RegisterInstance<TInterface>(this IContainerRegistry containerRegistry, TInterface instance, string name)
            => containerRegistry.RegisterInstance(typeof(TInterface), instance, name);

        public static IContainerRegistry RegisterSingleton<T>(this IContainerRegistry containerRegistry)
            => containerRegistry.RegisterSingleton(typeof(T), typeof(T));

        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry containerRegistry)
            where TTo : TFrom
            => containerRegistry.RegisterSingleton(typeof(TFrom), typeof(TTo));

        public static IContainerRegistry Register<T>(this IContainerRegistry containerRegistry)
            => containerRegistry.Register(typeof(T), typeof(T));

        public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry containerRegistry)
            where TTo : TFrom
            => containerRegistry.Register(typeof(TFrom), typeof(TTo));

        public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry containerRegistry, string name)
            where TTo : TFrom
            => containerRegistry.Register(typeof(TFrom), typeof(TTo), name);
    }
}
