/*
 * Implements the notification client for local mode, where no hub connection exists:
 * CreateHubConnection always throws NotSupportedException.
 */
using System;

using callerio.biOnyx.Shared.Models.DTO.Enrollment;

namespace callerio.biOnyx.Mobile.Core.Services.Notification
{
    public class NotificationServiceClientLocalMode : INotificationServiceClient
    {
        public IHubConnectionWrapper CreateHubConnection(NotificationConnectionInfoDTO connectionInfo) => throw new NotSupportedException();
    }
}
