// Stands in for Shiny.Notifications' INotificationManager (shows local notifications).
using System.Threading.Tasks;

namespace Shiny.Notifications
{
    public interface INotificationManager
    {
        /// <summary>
        /// Asks the user for permission to show notifications.
        /// </summary>
        Task<AccessState> RequestAccess();

        /// <summary>
        /// Shows the notification.
        /// </summary>
        Task Send(Notification notification);
    }
}
