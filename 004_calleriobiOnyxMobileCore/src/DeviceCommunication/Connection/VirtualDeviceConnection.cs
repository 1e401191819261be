/*
 * Represents a device that has no peripheral of its own and is reached through a channel of a
 * parent connection. Connection state, the combi flag, ConnectionType and IsSimulated are read
 * from the parent. The JSON-RPC client and the enrollment notification channel come from the
 * lazily built connection builder handed in at construction. In DeviceConnection that builder
 * registers the VirtualBleFingerprint channel on the parent's regular builder, so the parent's
 * link is built on first use. Identity, version, update and connect members throw
 * NotSupportedException, so callers query and connect through the parent.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using callerio.biOnyx.Device.DeviceCommunication.Clients;
using callerio.biOnyx.Device.DeviceCommunication.Decorators;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models;
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;
using callerio.biOnyx.Shared.Models.Device;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.IoT.Messages.Enrollment;
using Shiny.BluetoothLE;
namespace callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection
{
    internal class VirtualDeviceConnection : IDeviceConnection
    {
        /// <summary>
        /// Only IsConnected, IsCombi, ConnectionType and IsSimulated read it; everything else about
        /// the link goes through the builder.
        /// </summary>
        private readonly IDeviceConnection parent;

        /// <summary>
        /// Supplied by the parent; its Value is first read when JsonRpcClient or
        /// CreateEnrollmentNotificationChannel is used.
        /// </summary>
        private readonly Lazy<IConnectionBuilder> communicatorConnectionBuilder;

        /// <summary>
        /// The device behind a channel of the parent's link (the fingerprint unit of a
        /// combination); its JSON-RPC client runs on the builder of that channel.
        /// </summary>
        public VirtualDeviceConnection(IDeviceConnection parent, Lazy<IConnectionBuilder> communicatorConnectionBuilder)
        {
            this.parent = parent ?? throw new ArgumentNullException(nameof(parent));
            this.communicatorConnectionBuilder = communicatorConnectionBuilder ?? throw new ArgumentNullException(nameof(communicatorConnectionBuilder));
            // Built on the first read of JsonRpcClient, which in turn builds the builder; later
            // reads return the same client.
            this.jsonRpcClient = new Lazy<IJsonRpcChannelClient>(() => this.communicatorConnectionBuilder.Value.CreateJsonRpcChannel());
        }

        /// <summary>
        /// Public and writable, so callers can replace the client; JsonRpcClient reads the Value of
        /// whatever Lazy is held at the time.
        /// </summary>
        public Lazy<IJsonRpcChannelClient> jsonRpcClient;

        public Lazy<IJsonRpcChannelClient> jsonRpcClientSecure;

        public Lazy<IJsonRpcChannelClient> updateJsonRpcClient;

        public IJsonRpcChannelClient JsonRpcClient => jsonRpcClient.Value;

        public IJsonRpcChannelClient JsonRpcClientSecure => jsonRpcClientSecure.Value;

        public IJsonRpcChannelClient UpdateJsonRpcClient => updateJsonRpcClient.Value;

        public IEnumerable<string> ServiceUuids { get; set; }

        /// <summary>
        /// Follows the parent's peripheral connection, since the virtual device shares its link.
        /// </summary>
        public bool IsConnected => parent.IsConnected;

        public bool IsCombi => parent.IsCombi;

        public ConnectionType ConnectionType
        {
            get => parent.ConnectionType;
            // Setting is rejected because connection type and simulation state belong to the
            // parent.
            set => throw new NotSupportedException();
        }

        public bool IsSimulated
        {
            get => parent.IsSimulated;
            set => throw new NotSupportedException();
        }

        /// <summary>
        /// From here through IsComfortModeUpdateNeeded every member throws NotSupportedException:
        /// the virtual device has no peripheral, identity, version or update state of its own.
        /// </summary>
        public IPeripheral Peripheral => throw new NotSupportedException();

        public string Name { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public string SerialNumber { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public DeviceTypeEnum DeviceType { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public int ApiVersion { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public OnboardingDeviceType OnboardingType { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public DeviceOverviewShortDTO SecondaryDevice { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public IDeviceConnection SecondaryDeviceDeviceConnection => throw new NotSupportedException();

        public IEnumerable<string> AssociatedDevices { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public bool IsConnectable { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public bool IsBleUpdatePossible { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public bool IsBleUpdateRequired { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public bool IsLocalmodeSupported => throw new NotSupportedException();

        public bool IsLocalModeUpdateNeeded => throw new NotSupportedException();

        public bool IsLocalModeOnboardingNeeded => throw new NotSupportedException();

        public bool IsInverseCombiOnboarding { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public AddOnboardingDeviceTypeInfoDto ProductionDeviceTypeInfo { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public bool IsComfortModeUpdateNeeded => throw new NotSupportedException();

        /// <summary>
        /// Rssi and IsChargeablePlusMode are plain stored values, not taken from the parent.
        /// </summary>
        public int Rssi { get; set; }

        /// <summary>
        /// Always false for the virtual device.
        /// </summary>
        public bool IsTorredex => false;

        public bool IsChargeablePlusMode { get; set; }

        /// <summary>
        /// Connecting and disconnecting are done on the parent connection; every connect and
        /// disconnect method in this class throws NotSupportedException.
        /// </summary>
        public Task ConnectForLocalModeAsync(CancellationToken cancelToken = default) => throw new NotSupportedException();
        public Task DisconnectAsync() => throw new NotSupportedException();

        /// <summary>
        /// Opens the enrollment notification channel on this device's own builder rather than on
        /// the parent's regular builder.
        /// </summary>
        public NotificationChannel<BaseNotificationDto<NotifyEnrollmentParams>> CreateEnrollmentNotificationChannel() => communicatorConnectionBuilder
                                                                                                                            .Value
                                                                                                                            .CreateNotificationChannel<BaseNotificationDto<NotifyEnrollmentParams>>(callerio.biOnyx.Device.DeviceCommunication.LogicChannelType.FingerEnrollmentNotification);

        public Task<(IJsonRpcChannelClient, Client)> ConnectForUpdateAsync(callerio.biOnyx.Device.DeviceCommunication.LogicChannelType logicChannelForDevice, CancellationToken cancelToken = default) => throw new NotSupportedException();

        public Task ConnectForWifiLostAsync(CancellationToken cancelToken = default) => throw new NotSupportedException();

        public Task ConnectForUpdateInfoAsync(CancellationToken cancelToken = default) => throw new NotSupportedException();

        public Task<bool> TryReconnectAfterServiceChangeAsync(string targetService, CancellationToken cancellationToken = default) => throw new NotSupportedException();

        public Task ConnectForOnboardingAsync(CancellationToken cancelToken = default) => throw new NotSupportedException();
    }
}
