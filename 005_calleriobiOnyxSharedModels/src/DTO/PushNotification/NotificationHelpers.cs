/*
 * Joins tag expressions into one expression that requires every tag.
 */
using System.Linq;

namespace callerio.biOnyx.Shared.Models.DTO.PushNotification
{
    public static class NotificationHelpers
    {
        //https://docs.microsoft.com/en-us/azure/notification-hubs/notification-hubs-tags-segment-push-message
        public static string ConcatExpressionTags(params string[] tagExpressions)
        {
            // ("silent", "42") gives "silent&&42", and no arguments give an empty string.
            return string.Join("&&", tagExpressions);
        }
    }
}
