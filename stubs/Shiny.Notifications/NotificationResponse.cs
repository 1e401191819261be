// Stands in for Shiny.Notifications' NotificationResponse (the user's answer to a notification).
namespace Shiny.Notifications
{
    public class NotificationResponse
    {
        public NotificationResponse(Notification notification)
        {
            Notification = notification;
        }

        public Notification Notification { get; }
    }
}
