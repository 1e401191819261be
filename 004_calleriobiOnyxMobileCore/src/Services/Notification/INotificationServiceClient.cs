/*
 * Builds an IHubConnectionWrapper synchronously from a NotificationConnectionInfoDTO; connecting
 * happens later through the wrapper's StartAsync and closing through its DisposeAsync.
 */
using callerio.biOnyx.Shared.Models.DTO.Enrollment;

namespace callerio.biOnyx.Mobile.Core.Services.Notification
{
    public interface INotificationServiceClient
    {
        /// <summary>
        /// Creates a wrapped HubConnection
        /// </summary>
        IHubConnectionWrapper CreateHubConnection(NotificationConnectionInfoDTO connectionInfo);
    }

}
