// Stands in for Shiny.Notifications' notification manager: this machine has no notification tray,
// so access is granted and each notification sent is written to the log and kept in Sent.
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Shiny.Notifications
{
    /// <inheritdoc />
    public class NotificationManager : INotificationManager
    {
        private readonly ILogger<NotificationManager> logger;
        private readonly List<Notification> sent = new List<Notification>();

        public NotificationManager(ILogger<NotificationManager> logger = null)
        {
            this.logger = logger;
        }

        /// <summary>
        /// The notifications sent so far, oldest first.
        /// </summary>
        public IReadOnlyList<Notification> Sent
        {
            get
            {
                lock (sent)
                {
                    return sent.ToArray();
                }
            }
        }

        /// <inheritdoc />
        public Task<AccessState> RequestAccess() => Task.FromResult(AccessState.Available);

        /// <inheritdoc />
        public Task Send(Notification notification)
        {
            lock (sent)
            {
                sent.Add(notification);
            }

            logger?.LogInformation("Notification: {Title}: {Message}", notification.Title, notification.Message);
            return Task.CompletedTask;
        }
    }
}
