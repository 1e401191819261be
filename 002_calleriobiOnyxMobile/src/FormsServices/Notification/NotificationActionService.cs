/*
 * Takes a tapped notification's system id and payload, selects that system through the startup
 * service, and starts navigation in the background when the selection ends on the dashboard.
 * Webhook notifications go to the dashboard; all others open the notification center after a short
 * wait.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AsyncAwaitBestPractices;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using callerio.biOnyx.Mobile.FormsServices.Startup;
using callerio.biOnyx.Mobile.FormsServices.GlobalApplication;

namespace callerio.biOnyx.Mobile.FormsServices.Notification
{
    public class NotificationActionService
    {
        private readonly ApplicationStartupService applicationStartupService;
        private readonly IGlobalApplicationProvider globalApplicationProvider;
        private readonly ILogger<NotificationActionService> logger;

        public NotificationActionService(ApplicationStartupService applicationStartupService, IGlobalApplicationProvider globalApplicationProvider, ILogger<NotificationActionService> logger)
        {
            this.applicationStartupService = applicationStartupService;
            this.globalApplicationProvider = globalApplicationProvider;
            this.logger = logger;
        }

        public async Task ProcessFunctionNotificationActionAsync(Guid systemId, IReadOnlyDictionary<string, string> data, bool preventPerformFunctionNotification = false)
        {
            try
            {
                // Choosing the system comes first. The string it returns is the route the startup
                // flow ended on, and navigation follows only when that is "/DashboardMainPage".
                var result = await applicationStartupService.HandleChosenSystemAsync(systemId).ConfigureAwait(true);
                // When preventPerformFunctionNotification is true, the system is still chosen but
                // no page is opened.
                if (!preventPerformFunctionNotification && result == "/DashboardMainPage")
                {
                    if (data.TryGetValue("notificationType", out var notificationType) &&
                        ("functionWebhookExpiry".Equals(notificationType, StringComparison.Ordinal) ||
                         "functionWebhookDelete".Equals(notificationType, StringComparison.Ordinal) ||
                         "functionWebhookUpdate".Equals(notificationType, StringComparison.Ordinal)))
                    {
                        // This task is not awaited: the method returns before navigation ends, and
                        // the catch below does not cover its errors.
                        PerformFunctionWebhookNotificationActionAsync().SafeFireAndForget();
                    }
                    else
                    {
                        PerformFunctionNotificationActionAsync().SafeFireAndForget();
                    }
                }
            }
            catch (Exception e)
            {
                // Failures while choosing the system are logged and swallowed, so callers never
                // see them.
                logger.LogError(e, "ProcessFunctionNotificationActionAsync: Cannot process notifications");
            }
        }


        private async Task PerformFunctionNotificationActionAsync()
        {
            // Waits 500 ms before opening the notification center, giving the dashboard navigation
            // time to settle first.
            await Task.Delay(500).ConfigureAwait(true);
            _ = await globalApplicationProvider.GetNavigationServiceFromApplication().NavigateAsync("NotificationCenterPage").ConfigureAwait(true);
        }

        private async Task PerformFunctionWebhookNotificationActionAsync()
        {
            _ = await globalApplicationProvider.GetNavigationServiceFromApplication().NavigateAsync("/DashboardMainPage").ConfigureAwait(true);
        }
    }
}
