/*
 * Carries the user fields for a create or update request. Every value-type field is nullable, so
 * null can stand apart from false or zero, and this type has no validator.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace callerio.biOnyx.Shared.Models.DTO.User
{
    [TypewriterEnabled]
    [ExcludeFromCodeCoverage]
    public class CreateOrUpdateUserDTO
    {
        public string Name { get; set; }
        public int? GroupId { get; set; }

        public Guid? UserObjectId { get; set; }

        public string AdditionalInfo { get; set; }

        public TelemetryConsentEnum? TelemetryConsent { get; set; }
        public PushNotificationSettingsEnum? PushNotificationSettings { get; set; }
        public bool? IsAlexaSkillEnabled { get; set; }
        public bool? IsAccessLogEnabled { get; set; }

        public string PreferredLanguage { get; set; }

        public bool? SentToMarketing { get; set; }
    }
}
