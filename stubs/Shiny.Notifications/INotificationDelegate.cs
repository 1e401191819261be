// Stands in for Shiny.Notifications' INotificationDelegate (the app's handler of tapped notifications).
using System.Threading.Tasks;

namespace Shiny.Notifications
{
    public interface INotificationDelegate
    {
        /// <summary>
        /// Called when the user opens the app through a notification.
        /// </summary>
        Task OnEntry(NotificationResponse response);
    }
}
