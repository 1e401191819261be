/*
 * Stands in for a real device connection. Every connect call sets IsConnected to true and
 * completes at once, DisconnectAsync sets it back to false, and SendAsync echoes the request
 * payload as the response. Capability flags are plain settable properties. The derived ones
 * (IsCombi, IsLocalmodeSupported and the update and onboarding checks) are computed on each read
 * from ApiVersion, OnboardingType and the BLE update flags, so a caller sets those inputs first.
 * Enrollment notifications run over a private link that accepts every send and never delivers
 * data, so listeners on it simply wait.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using callerio.biOnyx.Device.DeviceCommunication;
using callerio.biOnyx.Device.DeviceCommunication.Clients;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Shared.Constants;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;
using callerio.biOnyx.Shared.Models.Device;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.IoT.Messages.Enrollment;
using Shiny.BluetoothLE;
using JsonRpcChannelClientMock = callerio.biOnyx.Mobile.Core.DeviceCommunication.MockService.JsonRpcChannelClientMock;

namespace callerio.biOnyx.Mobile.Core.DeviceCommunication.MockService
{
    public partial class DeviceConnectionMock : IDeviceConnection
    {
        public IEnumerable<string> ServiceUuids { get; set; }
        public string Name { get; set; }
        public string SerialNumber { get; set; }
        public DeviceTypeEnum DeviceType { get; set; }
        public int ApiVersion { get; set; }
        public DeviceOverviewShortDTO SecondaryDevice { get; set; }
        public IEnumerable<string> AssociatedDevices { get; set; }
        public bool IsConnected { get; set; }
        public bool IsSimulated { get; set; }

        public bool IsBleUpdatePossible { get; set; }
        public bool IsBleUpdateRequired { get; set; }

        public bool IsInverseCombiOnboarding { get; set; }
        /// <summary>
        /// Local mode is offered exactly when the onboarding type counts as a combi device, so
        /// assigning OnboardingType also changes this value.
        /// </summary>
        public bool IsLocalmodeSupported => IsCombi;
        /// <summary>
        /// True in two cases. In the first, the firmware API supports BLE update but not local
        /// mode, and an update is possible. In the second, the API already supports local mode but
        /// an update is flagged as required. IsBleUpdatePossible only matters in the first case and
        /// IsBleUpdateRequired only in the second.
        /// </summary>
        public bool IsLocalModeUpdateNeeded => (DeviceVersionHelper.SupportsBleUpdate((FirmwareAppApiVersion)ApiVersion) && !DeviceVersionHelper.SupportsLocalMode((FirmwareAppApiVersion)ApiVersion) && IsBleUpdatePossible) || (DeviceVersionHelper.SupportsLocalMode((FirmwareAppApiVersion)ApiVersion) && IsBleUpdateRequired);
        public bool IsComfortModeUpdateNeeded
        {
            get
            {
                // Only firmware without XBase onboarding support can need the update; with that
                // support the result stays false whatever OnboardingType is.
                var res = !DeviceVersionHelper.SupportsXBaseOnboarding((FirmwareAppApiVersion)ApiVersion);
                if (res)
                {
                    // With the default OnboardingType of Distributor this yields true, so an
                    // ApiVersion lacking XBase support is enough to report a needed update.
                    res = OnboardingType is OnboardingDeviceType.Distributor or OnboardingDeviceType.XBase;
                }

                return res;
            }
        }
        /// <summary>
        /// For an API that supports local mode, exactly one of this and the second case of
        /// IsLocalModeUpdateNeeded is true, decided by IsBleUpdateRequired alone.
        /// </summary>
        public bool IsLocalModeOnboardingNeeded => DeviceVersionHelper.SupportsLocalMode((FirmwareAppApiVersion)ApiVersion) && !IsBleUpdateRequired;
        public ConnectionType ConnectionType { get; set; }
        public AddOnboardingDeviceTypeInfoDto ProductionDeviceTypeInfo { get; set; }

        public IPeripheral Peripheral { get; set; }
        /// <summary>
        /// Each read builds a new mock client, so two reads never return the same instance and
        /// nothing carries over between them.
        /// </summary>
        public IJsonRpcChannelClient JsonRpcClient => new JsonRpcChannelClientMock();
        public IJsonRpcChannelClient JsonRpcClientSecure => new JsonRpcChannelClientMock();
        public bool IsConnectable { get; set; }
        public bool IsCombi => DeviceTypeHelper.IsCombiDevice(OnboardingType);
        /// <summary>
        /// Always null, because this connection never pairs with a second one.
        /// </summary>
        public IDeviceConnection SecondaryDeviceDeviceConnection { get; } = null;
        public int Rssi { get; set; }
        public bool IsTorredex { get => false; }
        public bool IsChargeablePlusMode { get; set; }

        /// <summary>
        /// The token is ignored; the connection counts as open as soon as this is called, as with
        /// the other connect methods below.
        /// </summary>
        public Task ConnectForLocalModeAsync(CancellationToken cancelToken = default)
        {
            IsConnected = true;
            return Task.CompletedTask;
        }

        public Task ConnectForUpdateInfoAsync(CancellationToken cancelToken = default)
        {
            IsConnected = true;
            return Task.CompletedTask;
        }

        public Task ConnectForOnboardingAsync(CancellationToken cancelToken = default)
        {
            IsConnected = true;
            return Task.CompletedTask;
        }

        public Task ConnectForWifiLostAsync(CancellationToken cancelToken = default)
        {
            IsConnected = true;
            return Task.CompletedTask;
        }

        /// <summary>
        /// A simulated device has no raw update channel, so only the (mocked) secure client is
        /// returned.
        /// </summary>
        public Task<(IJsonRpcChannelClient, Client)> ConnectForUpdateAsync(LogicChannelType logicChannelForDevice, CancellationToken cancelToken = default)
        {
            IsConnected = true;
            // The second item of the tuple is null, so a caller that uses the raw client gets null
            // here.
            return Task.FromResult<(IJsonRpcChannelClient, Client)>((JsonRpcClientSecure, null));
        }

        /// <summary>
        /// A simulated device sends no enrollment notifications: the channel listens on a link
        /// that never receives data.
        /// </summary>
        public NotificationChannel<BaseNotificationDto<NotifyEnrollmentParams>> CreateEnrollmentNotificationChannel()
            => new NotificationChannel<BaseNotificationDto<NotifyEnrollmentParams>>(new SilentCommunication());

        public Task DisconnectAsync()
        {
            // Only the flag flips; properties and derived values stay as they were, so a later
            // connect call restores the same state.
            IsConnected = false;
            return Task.CompletedTask;
        }

        public Task<bool> TryReconnectAfterServiceChangeAsync(string targetService, CancellationToken cancellationToken = default)
        {
            // Reports a successful reconnect for any target service, ignoring both targetService
            // and the token.
            return Task.Run(() => { return true; });
        }

        public Task<DeviceResponse> SendAsync(DeviceRequest request, CancellationToken cancellationToken)
        {
            // The response carries the request payload unchanged, so a caller reads back exactly
            // what it sent; no other response field is set.
            return Task.FromResult(new DeviceResponse() { Payload = request.Payload });
        }

        /// <summary>
        /// Distributor by default, which makes IsComfortModeUpdateNeeded depend only on ApiVersion
        /// until another type is assigned.
        /// </summary>
        public OnboardingDeviceType OnboardingType { get; set; } = OnboardingDeviceType.Distributor;

        /// <summary>
        /// The link of a simulated device: it accepts what is sent and never receives anything.
        /// </summary>
        private sealed class SilentCommunication : ICommunication
        {
            /// <summary>
            /// Adding and removing handlers do nothing, so no handler is stored and none is ever
            /// invoked.
            /// </summary>
            public event System.EventHandler<DataReceivedEventArgs> DataReceivedHandler
            {
                add { }
                remove { }
            }

            /// <summary>
            /// Every send is reported as successful and the bytes are discarded.
            /// </summary>
            public bool Send(byte[] data) => true;

            public Task<bool> SendAsync(byte[] data) => Task.FromResult(true);

            public Task ConnectAsync() => Task.CompletedTask;

            /// <summary>
            /// Holds no resources, so there is nothing to release.
            /// </summary>
            public void Dispose()
            {
            }
        }
    }
}
