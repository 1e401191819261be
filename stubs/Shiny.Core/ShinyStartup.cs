// Stands in for Shiny's IShinyStartup and ShinyStartup: what the app gives the Shiny host to
// register its services and logging, and, optionally, the service provider to build from them.
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Shiny
{
    /// <summary>The app's part in starting the Shiny host.</summary>
    public interface IShinyStartup
    {
        /// <summary>Registers the app's services.</summary>
        void ConfigureServices(IServiceCollection services);

        /// <summary>Sets up logging.</summary>
        void ConfigureLogging(ILoggingBuilder builder);

        /// <summary>Builds the service provider from the services; null leaves it to the host.</summary>
        IServiceProvider CreateServiceProvider(IServiceCollection services);
    }

    /// <summary>A startup that registers nothing; override what the app needs.</summary>
    public abstract class ShinyStartup : IShinyStartup
    {
        public virtual void ConfigureServices(IServiceCollection services)
        {
        }

        public virtual void ConfigureLogging(ILoggingBuilder builder)
        {
        }

        public virtual IServiceProvider CreateServiceProvider(IServiceCollection services) => null;
    }
}
