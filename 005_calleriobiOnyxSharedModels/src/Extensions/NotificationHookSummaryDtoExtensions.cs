/*
 * Builds a full notification hook DTO from a summary and a definition. It also rates a summary's
 * expiry, using the same thresholds as the function webhook expiry check.
 */
using callerio.biOnyx.Shared.Models.DTO.NotificationAPI;
using callerio.biOnyx.Shared.Models.Enums.ThirdParty;
using Newtonsoft.Json;

namespace callerio.biOnyx.Shared.Models.Extensions
{
    public static class NotificationHookSummaryDtoExtensions
    {
        public static NotificationHookDto ToNotificationHookDto(
            this NotificationHookSummaryDto notificationHookSummaryDTO,
            NotificationHookDefinitionDto notificationHookDefinitionDTO)
        {
            // A null summary returns null. Otherwise a Newtonsoft JSON round trip copies matching
            // properties into a new NotificationHookDto, and the definition is attached
            // afterwards.
            if (notificationHookSummaryDTO == null) return null;

            var notificationHookDTO = JsonConvert.DeserializeObject<NotificationHookDto>(
                JsonConvert.SerializeObject(
                    notificationHookSummaryDTO));

            notificationHookDTO.Definition = notificationHookDefinitionDTO;

            return notificationHookDTO;
        }

        public static WebhookExpiredEnum IsExpired(this NotificationHookSummaryDto notificationHookSummaryDto)
        {
            // A null DTO or missing expiry counts as Valid. Dates before IsExpiredCompareValue are
            // Expired, and dates below that value plus ExpiresSoonCompareValue are ExpiresSoon.
            if (notificationHookSummaryDto?.ExpiresAt != null)
            {
                if (notificationHookSummaryDto.ExpiresAt < SharedConstants.ThirdParty.IsExpiredCompareValue)
                {
                    return WebhookExpiredEnum.Expired;
                }

                if (notificationHookSummaryDto.ExpiresAt < SharedConstants.ThirdParty.IsExpiredCompareValue
                        .Add(SharedConstants.ThirdParty.ExpiresSoonCompareValue))
                {
                    return WebhookExpiredEnum.ExpiresSoon;
                }
            }

            return WebhookExpiredEnum.Valid;
        }
    }
}
