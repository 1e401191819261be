// Stands in for Shiny.Notifications' registration extension (UseNotifications).
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Shiny.Notifications;

namespace Shiny
{
    public static class NotificationServiceCollectionExtensions
    {
        /// <summary>
        /// Registers the notification manager and the app's delegate.
        /// </summary>
        public static IServiceCollection UseNotifications<TDelegate>(this IServiceCollection services)
            where TDelegate : class, INotificationDelegate
        {
            services.TryAddSingleton<INotificationManager, NotificationManager>();
            services.TryAddSingleton<INotificationDelegate, TDelegate>();
            return services;
        }
    }
}
