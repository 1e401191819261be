/*
 * Implements INotificationHookServiceClient without any backing service: listing encrypted hooks
 * gives an empty sequence, and the other members throw NotImplementedException. The Task-returning
 * members are not async, so those exceptions are thrown at the call itself, before any task is
 * returned or awaited.
 */
using callerio.biOnyx.Shared.Models.DTO.NotificationAPI;
using callerio.biOnyx.Shared.Models.DTO.System;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Services.NotificationApi
{
    public class NotificationHookServiceClientLocalMode : INotificationHookServiceClient
    {
        /// <inheritdoc />
        public Task<NotificationHookSummaryDto> CreateNotificationHookAsync(NotificationHookDto notificationHook)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc />
        public Task<NotificationHookDefinitionDto> DecryptNotificationHookDefinitionAsync(EncryptedNotificationHookDto encryptedNotificationHookDto, ThirdPartyKeyDto thirdPartyKey, CancellationToken cancellationToken = default)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc />
        public Task DeleteNotificationHookAsync(Guid? notificationHookId)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc />
        public Task<EncryptedNotificationHookDto> GetEncryptedNotificationHookAsync(Guid notificationHookId)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc />
        public Task<IEnumerable<EncryptedNotificationHookDto>> GetEncryptedNotificationHooksAsync()
        {
            // Task.FromResult completes at once. Its type argument is inferred from
            // Enumerable.Empty as IEnumerable<EncryptedNotificationHookDto>, which matches the
            // return type, so callers see no hooks rather than null.
            return Task.FromResult(Enumerable.Empty<EncryptedNotificationHookDto>());
        }

        /// <inheritdoc />
        public void InvalidateEncryptedNotificationHooksCache()
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc />
        public Task UpdateNotificationHookAsync(NotificationHookDto notificationHook)
        {
            throw new NotImplementedException();
        }
    }
}
