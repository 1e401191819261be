using callerio.biOnyx.Shared.Models.DTO.NotificationAPI;
using callerio.biOnyx.Shared.Models.DTO.System;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Services.NotificationApi
{
    /// <summary>
    /// Contract for notification hooks, whose definitions are stored encrypted and decrypted on the
    /// client with the third-party key.
    /// </summary>
    public interface INotificationHookServiceClient
    {
        /// <summary>
        /// Creates a new notification hook or override an existing one (same event type + same URL).
        /// </summary>
        /// <param name="notificationHook">The notification hook to create</param>
        /// <returns>Returns the summary of the created notification hook</returns>
        Task<NotificationHookSummaryDto> CreateNotificationHookAsync(NotificationHookDto notificationHook);

        /// <summary>
        /// Update a notification hook.
        /// </summary>
        /// <param name="notificationHook">Notification hook to Update</param>
        Task UpdateNotificationHookAsync(NotificationHookDto notificationHook);

        /// <summary>
        /// Delete a notification hook.
        /// </summary>
        /// <param name="notificationHookId">Notification hook id</param>
        Task DeleteNotificationHookAsync(Guid? notificationHookId);

        /// <summary>
        /// Returns all notification hooks for the current user.  The definitions are returned as encrypted content.
        /// </summary>
        Task<IEnumerable<EncryptedNotificationHookDto>> GetEncryptedNotificationHooksAsync();

        /// <summary>
        /// Returns a notification hook for the current user by its id.
        /// </summary>
        /// <returns>Notification hook that matches the id or exception oft not found</returns>
        Task<EncryptedNotificationHookDto> GetEncryptedNotificationHookAsync(Guid notificationHookId);

        /// <summary>
        /// Call after hooks are created, updated or deleted so cached encrypted hooks are not shown
        /// stale.
        /// </summary>
        void InvalidateEncryptedNotificationHooksCache();

        /// <summary>
        /// Needs the system's third-party key; without it the encrypted definition cannot be read.
        /// </summary>
        Task<NotificationHookDefinitionDto> DecryptNotificationHookDefinitionAsync(
            EncryptedNotificationHookDto encryptedNotificationHookDto, 
            ThirdPartyKeyDto thirdPartyKey, 
            CancellationToken cancellationToken = default);
    }
}
