/*
 * Payload keys and dotted text keys for invitation notifications.
 */
namespace callerio.biOnyx.Shared.Models.DTO.PushNotification
{
    public static class InvitationNotificationTemplateKeys
    {
        /// <summary>
        /// Title and Message carry a {0} slot that string.Format fills, e.g. title_x.
        /// </summary>
        public const string Title = "title_{0}";
        public const string Message = "message_{0}";
        public const string SystemId = "systemId";
        public const string InvitationId = "invitationId";

        /// <summary>
        /// The dotted keys form a separate set from the underscore payload keys above.
        /// </summary>
        public const string InvitationTitleKey = "Invitation.Title";

        public const string InvitationNotificationKey = "Invitation.Notification";
    }
}
