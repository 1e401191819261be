/*
 * Describes one discovered peripheral the app can talk to: its Shiny Bluetooth peripheral, a plain
 * and a secure JSON-RPC channel client, identity and capability flags, and a connect call for each
 * purpose. Each ConnectFor call takes an optional cancellation token. Only the update connect
 * hands anything back: a channel client together with a Client for the chosen logic channel.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using callerio.biOnyx.Device.DeviceCommunication;
using callerio.biOnyx.Device.DeviceCommunication.Clients;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.IoT.Messages.Enrollment;
using Shiny.BluetoothLE;

namespace callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection
{
    public interface IDeviceConnection
    {
        IPeripheral Peripheral { get; }
        IJsonRpcChannelClient JsonRpcClient { get; }
        IJsonRpcChannelClient JsonRpcClientSecure { get; }

        IEnumerable<string> ServiceUuids { get; set; }
        string Name { get; set; }
        string SerialNumber { get; set; }
        DeviceTypeEnum DeviceType { get; set; }
        int ApiVersion { get; set; }
        OnboardingDeviceType OnboardingType { get; set; }
        DeviceOverviewShortDTO SecondaryDevice { get; set; }
        IDeviceConnection SecondaryDeviceDeviceConnection { get; }
        IEnumerable<string> AssociatedDevices { get; set; }
        bool IsCombi { get; }
        bool IsConnected { get; }
        bool IsConnectable { get; set; }
        bool IsSimulated { get; set; }
        bool IsBleUpdatePossible { get; set; }
        bool IsBleUpdateRequired { get; set; }
        bool IsLocalmodeSupported { get; }
        bool IsLocalModeUpdateNeeded { get; }
        bool IsComfortModeUpdateNeeded { get; }
        bool IsLocalModeOnboardingNeeded { get; }
        bool IsInverseCombiOnboarding { get; set; }
        bool IsChargeablePlusMode { get; set; }
        bool IsTorredex { get; }

        ConnectionType ConnectionType { get; set; }
        AddOnboardingDeviceTypeInfoDto ProductionDeviceTypeInfo { get; set; }


        public int Rssi { get; set; }

        Task ConnectForUpdateInfoAsync(CancellationToken cancelToken = default);
        Task ConnectForOnboardingAsync(CancellationToken cancelToken = default);
        Task ConnectForLocalModeAsync(CancellationToken cancelToken = default);
        Task ConnectForWifiLostAsync(CancellationToken cancelToken = default);
        /// <summary>
        /// The only connect call with a result: it returns the channel client and the Client for
        /// the logic channel passed in, so the update flow can drive the device through them.
        /// </summary>
        Task<(IJsonRpcChannelClient, Client)> ConnectForUpdateAsync(LogicChannelType logicChannelForDevice, CancellationToken cancelToken = default);
        Task DisconnectAsync();

        NotificationChannel<BaseNotificationDto<NotifyEnrollmentParams>> CreateEnrollmentNotificationChannel();
        /// <summary>
        /// Takes the service UUID the device should expose after the change, such as one of the
        /// CommunicationConstants service UUIDs, and reports success as a bool.
        /// </summary>
        Task<bool> TryReconnectAfterServiceChangeAsync(string targetService, CancellationToken cancellationToken = default);
    }
}
