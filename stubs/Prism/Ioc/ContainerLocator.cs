// Stands in for Prism.Core's ContainerLocator: the one container of the application.
using System;

namespace Prism.Ioc
{
    /// <summary>Holds the application's container.</summary>
    public static class ContainerLocator
    {
        private static Lazy<IContainerExtension> lazyContainer;
        private static IContainerExtension current;

        /// <summary>The container, created on first use from the factory set last.</summary>
        public static IContainerExtension Current => current ??= lazyContainer?.Value;

        public static IContainerProvider Container => Current;

        /// <summary>Sets the factory of the container, unless a container already exists.</summary>
        public static void SetContainerExtension(Func<IContainerExtension> factory)
        {
            if (current == null)
            {
                lazyContainer = new Lazy<IContainerExtension>(factory);
            }
        }

        /// <summary>Forgets the container.</summary>
        public static void ResetContainer()
        {
            current = null;
            lazyContainer = null;
        }
    }
}
