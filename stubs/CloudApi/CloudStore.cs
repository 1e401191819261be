// Stands in for the cloud API's database: everything the app posts, puts, patches and deletes is
// kept here in memory, and every answer is computed from it.
using System;
using System.Collections.Generic;
using System.Linq;
using callerio.biOnyx.Shared.Models.DTO.Group;
using callerio.biOnyx.Shared.Models.DTO.Invitation;
using callerio.biOnyx.Shared.Models.DTO.Location;
using callerio.biOnyx.Shared.Models.DTO.Log;
using callerio.biOnyx.Shared.Models.DTO.MobileClient;
using callerio.biOnyx.Shared.Models.DTO.Notification;
using callerio.biOnyx.Shared.Models.DTO.NotificationAPI;
using callerio.biOnyx.Shared.Models.DTO.System;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;
using callerio.biOnyx.Shared.Models.DTO.User;

namespace CloudApi
{
    public class CloudStore
    {
        /// <summary>
        /// Every handler reads and writes under this lock.
        /// </summary>
        public object Gate { get; } = new object();

        public Dictionary<Guid, UserAccount> Users { get; } = new Dictionary<Guid, UserAccount>();

        public Dictionary<Guid, CloudSystem> Systems { get; } = new Dictionary<Guid, CloudSystem>();

        public List<InvitationDTO> Invitations { get; } = new List<InvitationDTO>();

        /// <summary>
        /// Pending e-mail changes by confirmation id.
        /// </summary>
        public Dictionary<Guid, (Guid UserId, string NewEmail)> EmailChanges { get; } = new Dictionary<Guid, (Guid, string)>();

        public Dictionary<Guid, (byte[] Content, string ContentType)> ProfileImages { get; } = new Dictionary<Guid, (byte[], string)>();

        /// <summary>
        /// The lowest app versions the API still serves (reported by the outdated-API route).
        /// </summary>
        public Version MinVersionAndroid { get; set; } = new Version(1, 0);

        public Version MinVersionIos { get; set; } = new Version(1, 0);

        private int lastLocationId;

        public int NextLocationId() => ++lastLocationId;

        public UserAccount UserByObjectId(Guid objectId) => Users.Values.FirstOrDefault(u => u.ObjectId == objectId);

        public UserAccount UserByEmail(string email) => Users.Values.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// A person: one with a sign-in (object id) or one an administrator created without one.
    /// </summary>
    public class UserAccount
    {
        public Guid UserId { get; set; }

        public Guid? ObjectId { get; set; }

        public string Email { get; set; }

        public string DisplayName { get; set; }

        public Guid? OwnSystemId { get; set; }

        public string AdditionalInfo { get; set; }

        public TelemetryConsentEnum TelemetryConsent { get; set; }

        public EmailConfirmationTypeEnum PendingConfirmation { get; set; }

        public PushNotificationSettingsEnum PushNotificationSettings { get; set; }

        public bool IsAlexaSkillEnabled { get; set; }

        public bool IsAccessLogEnabled { get; set; }

        public string PreferredLanguage { get; set; }

        public bool? SentToMarketing { get; set; }
    }

    /// <summary>
    /// A system (one customer's installation) with its members and what belongs to it.
    /// </summary>
    public class CloudSystem
    {
        public Guid SystemId { get; set; }

        public Guid OwnerUserId { get; set; }

        public DateTime Created { get; set; }

        public DateTime? Started { get; set; }

        public DateTime? Expires { get; set; }

        public LocationDTO Location { get; set; }

        public Dictionary<Guid, Membership> Members { get; } = new Dictionary<Guid, Membership>();

        /// <summary>
        /// Each member's backup of the system key.
        /// </summary>
        public Dictionary<Guid, UserKeyBackupDTO> KeyBackups { get; } = new Dictionary<Guid, UserKeyBackupDTO>();

        public HashSet<string> SystemKeyHashes { get; } = new HashSet<string>();

        public int? MinimumFirmwareVersion { get; set; }

        public List<LogOverviewDTO> Logs { get; } = new List<LogOverviewDTO>();

        /// <summary>
        /// Notifications by the user they are for.
        /// </summary>
        public Dictionary<Guid, List<NotificationOverviewDTO>> Notifications { get; } = new Dictionary<Guid, List<NotificationOverviewDTO>>();

        /// <summary>
        /// The members' phones by device id.
        /// </summary>
        public Dictionary<string, MobileClientRecord> MobileClients { get; } = new Dictionary<string, MobileClientRecord>();

        public ThirdPartyKeyDto ThirdPartyKey { get; set; }

        /// <summary>
        /// Third-party clients registered for the system's integration.
        /// </summary>
        public List<ThirdPartyClientDTO> ThirdPartyClients { get; } = new List<ThirdPartyClientDTO>();

        public ThirdPartyKeyDto NotificationApiKey { get; set; }

        public DateTime? NotificationApiPrivacyConfirmed { get; set; }

        /// <summary>
        /// The system's user groups by id.
        /// </summary>
        public Dictionary<int, GroupOverviewDTO> Groups { get; } = new Dictionary<int, GroupOverviewDTO>();

        /// <summary>
        /// Device ids of the devices onboarded into this system.
        /// </summary>
        public HashSet<string> DeviceIds { get; } = new HashSet<string>();

        public bool IsOnboarded => DeviceIds.Count > 0;
    }

    public class Membership
    {
        public Guid UserId { get; set; }

        public UserRole Role { get; set; }

        public List<UserPermissionDTO> Permissions { get; set; } = new List<UserPermissionDTO>();

        public DateTime? StartTimestampUtc { get; set; }

        public DateTime? EndTimestampUtc { get; set; }

        public bool IsDisabled { get; set; }

        public int? GroupId { get; set; }
    }

    public class MobileClientRecord
    {
        public Guid UserId { get; set; }

        public CreateMobileClientDTO Client { get; set; }

        public CreateNonceForMobileClientDTO LastNonce { get; set; }

        public IntegrityResultDTO IntegrityState { get; set; }
    }
}
