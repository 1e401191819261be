// Stands in for Shiny's ShinyHost: the host that collects the startup's and the platform's
// services into one service provider and resolves from it.
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Shiny
{
    /// <summary>The Shiny host.</summary>
    public static class ShinyHost
    {
        /// <summary>The provider of every service registered at Init.</summary>
        public static IServiceProvider ServiceProvider { get; private set; }

        /// <summary>
        /// Starts the host: the platform, its connectivity, logging, the startup's services, then the platform's
        /// services; the service provider is the startup's, or else Microsoft's built from the
        /// collection.
        /// </summary>
        public static void Init(IPlatform platform, IShinyStartup startup = null, Action<IServiceCollection> platformBuild = null)
        {
            var services = new ServiceCollection();
            if (platform != null)
            {
                services.AddSingleton(platform);
            }

            services.AddSingleton<Net.IConnectivity, Net.Connectivity>();
            services.AddLogging(builder => startup?.ConfigureLogging(builder));
            startup?.ConfigureServices(services);
            platformBuild?.Invoke(services);

            ServiceProvider = startup?.CreateServiceProvider(services) ?? services.BuildServiceProvider();
        }

        /// <summary>The service, or default when it isn't registered (or the host isn't started).</summary>
        public static T Resolve<T>() => ServiceProvider == null ? default : (T)ServiceProvider.GetService(typeof(T));
    }
}
