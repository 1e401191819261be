using System;
using System.Collections.Generic;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.Device;
using FluentValidation;
using callerio.biOnyx.Shared.Models.IoT.Messages;

namespace callerio.biOnyx.Shared.Models.DTO.Device
{
    /// <summary>
    /// A device as the overview lists it.
    /// </summary>
    [TypewriterEnabled]
    public class DeviceOverviewDTO
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string SerialNumber { get; set; }
        public DeviceTypeEnum DeviceType { get; set; }
        public DeviceVariant DeviceVariant { get; set; }
        public DeviceOnlineStatus OnlineStatus { get; set; }
        public DeviceSystemStatus SystemStatus { get; set; }
        public DeviceConfigurationStateEnum DeviceConfigurationState { get; set; }
        public AlexaActionRequiredTypeEnum AlexaActionRequiredType { get; set; }
        public bool IsTimezoneSentToDevice { get; set; }
        public int FirmwareAppApiVersion { get; set; }
        public bool IsCombinationDevice { get; set; }
        public bool IsAccessPointAssigned { get; set; }
        public bool IsDummy { get; set; }
        public DeviceOverviewDTO SecondaryDevice { get; set; }
        public List<string> ConnectedDevicesIds { get; set; }
        public int? LocationId { get; set; }
        public string LocationName { get; set; }
        public int? AreaId { get; set; }
        public string AreaName { get; set; }
    }

    /// <summary>
    /// A device connected to another one (the second device of a combination).
    /// </summary>
    [TypewriterEnabled]
    public class DeviceOverviewShortDTO
    {
        public string DeviceId { get; set; }
        public string Name { get; set; }
        public DeviceTypeEnum DeviceType { get; set; }
        public DeviceOnlineStatus OnlineStatus { get; set; }
        public DeviceSystemStatus SystemStatus { get; set; }
    }

    public class DeviceOverviewShortDTOValidator : AbstractValidator<DeviceOverviewShortDTO>
    {
        public DeviceOverviewShortDTOValidator()
        {
            RuleFor(dto => dto.DeviceId).NotEmpty();
            RuleFor(dto => dto.DeviceType).IsInEnum();
        }
    }

    /// <summary>
    /// A device as an access point lists it.
    /// </summary>
    [TypewriterEnabled]
    public class DeviceAccessPointOverviewDTO
    {
        public string DeviceId { get; set; }
        public string Name { get; set; }
        public DeviceTypeEnum DeviceType { get; set; }
        public int FunctionCount { get; set; }
        public DeviceOnlineStatus OnlineStatus { get; set; }
        public DeviceSystemStatus SystemStatus { get; set; }
    }

    public class DeviceAccessPointOverviewDTOValidator : AbstractValidator<DeviceAccessPointOverviewDTO>
    {
        public DeviceAccessPointOverviewDTOValidator()
        {
            RuleFor(dto => dto.DeviceId).NotEmpty();
            RuleFor(dto => dto.DeviceType).IsInEnum();
            RuleFor(dto => dto.FunctionCount).GreaterThanOrEqualTo(0);
        }
    }

    /// <summary>
    /// What a device reports about itself: type, firmware, network and connected devices.
    /// </summary>
    [TypewriterEnabled]
    public class DeviceInformationDTO
    {
        public string Name { get; set; }
        public DeviceTypeEnum Type { get; set; }
        public string FirmwareVersion { get; set; }
        public int FirmwareAppApiVersion { get; set; }
        public int FirmwareCloudApiVersion { get; set; }
        public string WLanIpAddress { get; set; }
        public string WLanNetMask { get; set; }
        public string WLanGateWay { get; set; }
        public string WLanMac { get; set; }
        public DeviceConnectionStatus WLanConnectionStatus { get; set; }
        public string EthIpAddress { get; set; }
        public string EthNetMask { get; set; }
        public string EthGateWay { get; set; }
        public string EthMac { get; set; }
        public DeviceConnectionStatus EthConnectionStatus { get; set; }
        public string BluetoothMac { get; set; }
        public string AnonymDeviceId { get; set; }
        public IList<DeviceOverviewShortDTO> ConnectedDevices { get; set; } = new List<DeviceOverviewShortDTO>();

        /// <summary>
        /// Hashes of the system keys the device holds.
        /// </summary>
        public IList<string> SysKeyHashes { get; set; } = new List<string>();

        /// <summary>
        /// Whether the device holds any system key.
        /// </summary>
        public bool HasSysKeys()
        {
            return SysKeyHashes != null && SysKeyHashes.Count > 0;
        }
    }

    /// <summary>
    /// State of a network connection of a device.
    /// </summary>
    public enum DeviceConnectionStatus
    {
        Unknown = 0,
        NotConfigured = 1,
        Online = 2,
        Offline = 3,
        LostWithCachedState = 4,
    }

    /// <summary>
    /// Firmware versions of a device, per API.
    /// </summary>
    [TypewriterEnabled]
    public class DeviceVersionDTO
    {
        public string FirmwareVersion { get; set; }
        public int FirmwareAppApiVersion { get; set; }
        public int FirmwareCloudApiVersion { get; set; }
    }

    /// <summary>
    /// State of one kind of synchronization with a device.
    /// </summary>
    [TypewriterEnabled]
    public class SynchronizationDTO
    {
        public SynchronizationStateEnum SynchronizationState { get; set; }
        public DateTime? LastChangeUtc { get; set; }
    }

    /// <summary>
    /// Synchronization of finger templates and device rules with one device.
    /// </summary>
    [TypewriterEnabled]
    public class DeviceSynchronizationStateDTO
    {
        public string DeviceId { get; set; }
        public SynchronizationDTO FingerTemplateSynchronization { get; set; } = new SynchronizationDTO();
        public SynchronizationDTO DeviceRuleSynchronization { get; set; } = new SynchronizationDTO();
    }

    public class DeviceSynchronizationStateDTOValidator : AbstractValidator<DeviceSynchronizationStateDTO>
    {
        public DeviceSynchronizationStateDTOValidator()
        {
            RuleFor(dto => dto.DeviceId).NotEmpty();
            RuleFor(dto => dto.FingerTemplateSynchronization).NotNull().SetValidator(new SynchronizationDTOValidator());
            RuleFor(dto => dto.DeviceRuleSynchronization).NotNull().SetValidator(new SynchronizationDTOValidator());
        }
    }

    /// <summary>
    /// Synchronization states of all devices of a system.
    /// </summary>
    [TypewriterEnabled]
    public class SystemSynchronizationStateDTO
    {
        public SystemSynchronizationStateDTO()
        {
        }

        public SystemSynchronizationStateDTO(IEnumerable<DeviceSynchronizationStateDTO> deviceSynchronizationStates)
        {
            DeviceSynchronizationStates = new List<DeviceSynchronizationStateDTO>(deviceSynchronizationStates ?? new List<DeviceSynchronizationStateDTO>());
        }

        public IList<DeviceSynchronizationStateDTO> DeviceSynchronizationStates { get; set; } = new List<DeviceSynchronizationStateDTO>();
    }

    /// <summary>
    /// Online status of a device and when it was last heard of.
    /// </summary>
    [TypewriterEnabled]
    public class DeviceOnlineStatusDTO
    {
        public DeviceOnlineStatus Status { get; set; }
        public DateTime? LastHeartbeatReceivedUtc { get; set; }
    }

    /// <summary>
    /// Moves a device to an access point, in the given role.
    /// </summary>
    [TypewriterEnabled]
    public class MoveDeviceToAccessPointDTO
    {
        public string DeviceId { get; set; }
        public int? AccessPointId { get; set; }
        public DeviceCategoryEnum DeviceCategoryForAssignment { get; set; }
    }

    /// <summary>
    /// A message for a device's cloud channel.
    /// </summary>
    [TypewriterEnabled]
    public class SendMessageToDeviceDTO
    {
        public SendMessageToDeviceDTO()
        {
        }

        public SendMessageToDeviceDTO(int channel, string payload)
        {
            Channel = channel;
            Payload = payload;
        }

        public int Channel { get; set; }
        public string Payload { get; set; }
    }

    /// <summary>
    /// A JSON-RPC method call that the cloud passes on to a device.
    /// </summary>
    [TypewriterEnabled]
    public class SendDirectMessageToDeviceDTO
    {
        public SendDirectMessageToDeviceDTO()
        {
        }

        /// <summary>
        /// A call of <paramref name="method"/> carrying the (Base64) command for a logic channel, answered
        /// within <paramref name="timeout"/> milliseconds.
        /// </summary>
        public SendDirectMessageToDeviceDTO(string method, int channel, string commandData, int timeout)
        {
            Method = method;
            Payload = new QueryMsgCommandDTO { Channel = channel, CommandData = commandData, Timeout = timeout };
        }

        public string Method { get; set; }
        public QueryMsgCommandDTO Payload { get; set; }
    }

    /// <summary>
    /// The device's answer to a <see cref="SendDirectMessageToDeviceDTO"/>.
    /// </summary>
    [TypewriterEnabled]
    public class SendDirectMessageToDeviceResultDTO
    {
        public string DeviceId { get; set; }
        public QueryMsgResponse QueryMsgResponse { get; set; }
    }
}
