/*
 * Handles a tap on a local notification: it waits until the action service can be resolved from
 * the Shiny container, then passes it the payload's "systemId" as a GUID together with the whole
 * payload.
 */
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.FormsServices.Notification;
using Shiny;
using Shiny.Notifications;

namespace callerio.biOnyx.Mobile.FormsServices.Notification
{
    public class NotificationDelegate : INotificationDelegate
    {
        private const int WaitingTimeForServicesMiliseconds = 500;

        public async Task OnEntry(NotificationResponse response)
        {
            response.Notification.Payload.TryGetValue("systemId", out string systemId);
            var notificationActionService = ShinyHost.Resolve<NotificationActionService>();
            // Polls every 500 ms with no limit until resolving returns an instance.
            while (notificationActionService is null)
            {
                await Task.Delay(WaitingTimeForServicesMiliseconds).ConfigureAwait(true);
                notificationActionService = ShinyHost.Resolve<NotificationActionService>();
            }

            await notificationActionService.ProcessFunctionNotificationActionAsync(System.Guid.Parse(systemId), response.Notification.Payload).ConfigureAwait(true);
        }
    }
}
