// Stands in for Shiny.Push's registration extension (UsePush).
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Shiny.Push;

namespace Shiny
{
    public static class PushServiceCollectionExtensions
    {
        /// <summary>
        /// Registers the push manager and the app's delegate.
        /// </summary>
        public static IServiceCollection UsePush<TDelegate>(this IServiceCollection services)
            where TDelegate : class, IPushDelegate
        {
            services.TryAddSingleton<IPushManager, PushManager>();
            services.TryAddSingleton<IPushDelegate, TDelegate>();
            return services;
        }
    }
}
