/*
 * Two key sets for the expiration notification: dotted text keys, and title and message payload
 * keys with a {0} slot, the latter excluded from coverage.
 */
using System.Diagnostics.CodeAnalysis;

namespace callerio.biOnyx.Shared.Models.DTO.PushNotification
{
    public static class AlexaExpirationNotificationTextTemplateKeys
    {
        public const string NotificationTitleKey = "Alexa.ExpirationNotification.Title";
        public const string NotificationMessageKey = "Alexa.ExpirationNotification.Message";
    }

    [ExcludeFromCodeCoverage] 
    public static class AlexaExpirationTemplateKeys
    {
        public const string Title = "title_{0}";
        public const string Message = "message_{0}";
    }
}
