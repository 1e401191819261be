// Stands in for the cloud API's database: everything the app posts, puts, patches and deletes is
// kept here in memory, and every answer is computed from it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.Group;
using callerio.biOnyx.Shared.Models.DTO.Invitation;
using callerio.biOnyx.Shared.Models.DTO.Location;
using callerio.biOnyx.Shared.Models.DTO.Log;
using callerio.biOnyx.Shared.Models.DTO.MobileClient;
using callerio.biOnyx.Shared.Models.DTO.Notification;
using callerio.biOnyx.Shared.Models.DTO.NotificationAPI;
using callerio.biOnyx.Shared.Models.DTO.PushNotification;
using callerio.biOnyx.Shared.Models.DTO.System;
using callerio.biOnyx.Shared.Models.DTO.SystemKeyRecovery;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;
using callerio.biOnyx.Shared.Models.DTO.TimeSchedule;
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

        /// <summary>
        /// Key recovery requests with the keys a system administrator sent in answer.
        /// </summary>
        public List<(KeyRecoveryDTO Request, List<InvitationSystemKeyDTO> Keys)> KeyRecoveries { get; } = new List<(KeyRecoveryDTO, List<InvitationSystemKeyDTO>)>();

        /// <summary>
        /// The phones registered for push notifications, by installation id.
        /// </summary>
        public Dictionary<string, DeviceInstallationDTO> Installations { get; } = new Dictionary<string, DeviceInstallationDTO>();

        public Dictionary<Guid, (byte[] Content, string ContentType)> ProfileImages { get; } = new Dictionary<Guid, (byte[], string)>();

        /// <summary>
        /// What the server sees of each device's own link (DeviceLinkRoutes.cs), by device id
        /// (serial number); kept apart from the systems, as a device polls before it is created.
        /// </summary>
        public ConcurrentDictionary<string, DeviceLinkState> Links { get; } = new ConcurrentDictionary<string, DeviceLinkState>(StringComparer.OrdinalIgnoreCase);

        public DeviceLinkState Link(string deviceId) => Links.GetOrAdd(deviceId, _ => new DeviceLinkState());

        /// <summary>
        /// The API version this server speaks: a request asking for another major version, or a
        /// newer minor one, is answered 400 (Bad Request), as the app expects of a backend that
        /// does not match it.
        /// </summary>
        public Version ApiVersion { get; set; } = new Version(6, 2);

        /// <summary>
        /// The release of the published firmware to the systems created here (UpdatePending or
        /// UpdateRequired); null when it is not released.
        /// </summary>
        public DeviceSystemStatus? FirmwareRelease { get; set; }

        /// <summary>
        /// The plan of the systems kept here: its limits are reported to the app and held to by
        /// the routes that add time windows, fingerprint devices and memberships of other systems.
        /// Chargeable devices are not let through.
        /// </summary>
        public SystemLimitsDto Limits { get; set; } = new SystemLimitsDto
        {
            MaxAdminAndUsersCount = 100,
            MaxAdminCount = 10,
            MaxFingerprintDeviceCount = 10,
            MaxFpCountPerUser = 10,
            MaxFunctionWebhookCount = 10,
            MaxTimeWindowCount = 20,
            MaxForeignSystemsCount = 5,
            IgnoreChargeablePlusMode = false,
        };

        /// <summary>
        /// The lowest app versions the API still serves (reported by the outdated-API route).
        /// </summary>
        public Version MinVersionAndroid { get; set; } = new Version(1, 0);

        public Version MinVersionIos { get; set; } = new Version(1, 0);

        private int lastLocationId;
        private int lastFunctionId;
        private int lastAccessPointId;
        private int lastTimeWindowId;
        private int lastGroupId;

        public int NextLocationId() => ++lastLocationId;

        public int NextFunctionId() => ++lastFunctionId;

        public int NextAccessPointId() => ++lastAccessPointId;

        public int NextTimeWindowId() => ++lastTimeWindowId;

        public int NextGroupId() => ++lastGroupId;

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

        /// <summary>
        /// The status the devices the published firmware waits for report (its update pending or
        /// required), as the server released it to the system; null when it is not released.
        /// </summary>
        public DeviceSystemStatus? FirmwareRelease { get; set; }

        /// <summary>
        /// When the system's devices update automatically (off until an administrator sets it).
        /// </summary>
        public DeviceUpdateSettingsDTO DeviceUpdateSettings { get; set; } = new DeviceUpdateSettingsDTO();

        /// <summary>
        /// What the app last reported of each device's synchronization, by device id.
        /// </summary>
        public Dictionary<string, DeviceSynchronizationStateDTO> Synchronization { get; } = new Dictionary<string, DeviceSynchronizationStateDTO>(StringComparer.OrdinalIgnoreCase);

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
        /// The devices onboarded into this system, by device id (serial number).
        /// </summary>
        public Dictionary<string, DeviceRecord> Devices { get; } = new Dictionary<string, DeviceRecord>(StringComparer.OrdinalIgnoreCase);

        public Dictionary<int, FunctionRecord> Functions { get; } = new Dictionary<int, FunctionRecord>();

        public Dictionary<int, AccessPointRecord> AccessPoints { get; } = new Dictionary<int, AccessPointRecord>();

        /// <summary>
        /// The system's time schedule: its time windows by id and the users it applies to.
        /// </summary>
        public Dictionary<int, TimeWindowDTO> TimeWindows { get; } = new Dictionary<int, TimeWindowDTO>();

        public HashSet<Guid> TimeScheduleUserIds { get; } = new HashSet<Guid>();

        /// <summary>
        /// Third-party webhooks of the system's functions, by id, with the user who made them.
        /// </summary>
        public Dictionary<Guid, (InternalFunctionWebhookDTO Webhook, Guid CreatorUserId)> FunctionWebhooks { get; } = new Dictionary<Guid, (InternalFunctionWebhookDTO, Guid)>();

        /// <summary>
        /// Updates third parties asked for, by webhook id, until a member confirms them.
        /// </summary>
        public Dictionary<Guid, InternalFunctionWebhookDTO> RequestedWebhookUpdates { get; } = new Dictionary<Guid, InternalFunctionWebhookDTO>();

        /// <summary>
        /// Notification API hooks by id.
        /// </summary>
        public Dictionary<Guid, NotificationHookDto> NotificationHooks { get; } = new Dictionary<Guid, NotificationHookDto>();

        /// <summary>
        /// App logs sent to support, by support transaction.
        /// </summary>
        public Dictionary<Guid, byte[]> SupportAppLogs { get; } = new Dictionary<Guid, byte[]>();

        /// <summary>
        /// Support action requests filed for this system and their answers, by support transaction.
        /// </summary>
        public Dictionary<Guid, SupportActionRecord> SupportActions { get; } = new Dictionary<Guid, SupportActionRecord>();

        /// <summary>
        /// Production data (unit, line, variant) the app read from devices it onboards, by device id.
        /// </summary>
        public Dictionary<string, DeviceTypeInfoDto> DeviceTypeInfos { get; } = new Dictionary<string, DeviceTypeInfoDto>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The members' access properties (enrolled fingers and other media), by id.
        /// </summary>
        public Dictionary<Guid, AccessPropertyRecord> AccessProperties { get; } = new Dictionary<Guid, AccessPropertyRecord>();

        /// <summary>
        /// The devices the app is provisioning into this system (joining them to the network).
        /// </summary>
        public HashSet<string> Provisioning { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The commands the app sent to the system's devices through the cloud: accepted and kept
        /// here, as no device is reached from this server.
        /// </summary>
        public List<(string DeviceId, string Command, DateTime Time)> DeviceCommands { get; } = new List<(string, string, DateTime)>();

        public bool IsOnboarded => Devices.Count > 0;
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

namespace CloudApi
{
    using callerio.biOnyx.Shared.Device;
    using callerio.biOnyx.Shared.Models.Device;
    using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
    using callerio.biOnyx.Shared.Models.DTO.Device;
    using callerio.biOnyx.Shared.Models.DTO.Function;
    using callerio.biOnyx.Shared.Models.DTO.Relay;

    /// <summary>
    /// A device of a system; the parts of a combination device name their primary device.
    /// </summary>
    public class DeviceRecord
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public DeviceTypeEnum DeviceType { get; set; }

        public DeviceVariant DeviceVariant { get; set; }

        public int FirmwareAppApiVersion { get; set; }

        public int NumOfRelays { get; set; }

        public int LocationId { get; set; }

        public string PrimaryDeviceId { get; set; }

        public int? AccessPointId { get; set; }

        public bool IsAlexaEnabled { get; set; }

        public string Timezone { get; set; }

        public bool IsTimezoneSentToDevice { get; set; }

        public DeviceReplacementInfoDTO ReplacementInfo { get; set; }

        /// <summary>
        /// Whether the update to the published firmware was started on the device
        /// ("DeviceUpdate/Start"); it is updating as long as that firmware still waits for it.
        /// </summary>
        public bool UpdateStarted { get; set; }

        /// <summary>
        /// The device's own link to the server.
        /// </summary>
        public DeviceLinkState Link { get; set; } = new DeviceLinkState();

        /// <summary>
        /// The firmware version the device runs, as it last reported it over its link.
        /// </summary>
        public string FirmwareVersion => Link.FirmwareVersion;

        /// <summary>
        /// Online while the device's link polls the server.
        /// </summary>
        public DeviceOnlineStatus OnlineStatus => Link.IsOnline ? DeviceOnlineStatus.Online : DeviceOnlineStatus.Offline;
    }

    /// <summary>
    /// A function: a relay operation of a device, reachable from access points.
    /// </summary>
    public class FunctionRecord
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public FunctionTypeEnum Type { get; set; }

        public string DeviceId { get; set; }

        public int RelayId { get; set; }

        public RelayOperationEnum Operation { get; set; }

        public int Duration { get; set; }

        public HashSet<int> AccessPointIds { get; } = new HashSet<int>();
    }

    public class AccessPointRecord
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public AccessPointTypeEnum Type { get; set; }

        public int LocationId { get; set; }
    }
}

namespace CloudApi
{
    using callerio.biOnyx.Shared.Models.DTO.AccessProperty;

    /// <summary>
    /// A member's access property and the functions it may run, each at an access point.
    /// </summary>
    public class AccessPropertyRecord
    {
        public Guid Id { get; set; }

        public Guid UserId { get; set; }

        public AccessPropertyTypeEnum Type { get; set; }

        public FingerIdentifier? Finger { get; set; }

        public HashSet<(int FunctionId, int AccessPointId)> Assignments { get; } = new HashSet<(int, int)>();
    }
}
