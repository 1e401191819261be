/*
 * Full user record holding identity, contact data, per-system roles, group, consent and feature
 * flags. It has no validator here; OutdatedApiDTO and UserDetailsDTO check it through
 * UserDTOValidator.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using FluentValidation;
using callerio.biOnyx.Shared.Models.DTO.Group;

namespace callerio.biOnyx.Shared.Models.DTO.User
{
    [Serializable]
    [TypewriterEnabled]
    [ExcludeFromCodeCoverage]
    public class UserDTO
    {
        public Guid UserId { get; set; }
        /// <summary>
        /// Nullable, unlike UserId, so a user can exist without this object id or an own system.
        /// </summary>
        public Guid? UserObjectId { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public Guid? OwnSystemId { get; set; }
        public IList<SystemRoleDTO> SystemRoles { get; set; }
        public GroupOverviewDTO Group { get; set; }
        public string AdditionalInfo { get; set; }
        public TelemetryConsentEnum TelemetryConsent { get; set; }
        public EmailConfirmationTypeEnum PendingConfirmation { get; set; }
        public bool IsDisabled { get; set; }
        public PushNotificationSettingsEnum PushNotificationSettings { get; set; }
        public bool IsAlexaSkillEnabled { get; set; }
        public bool IsAccessLogEnabled { get; set; }
    }
}
