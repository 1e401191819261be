/*
 * Builds a device connection that goes through the cloud direct-messaging client instead of a
 * local link. It follows the base builder's steps in a fixed order. CreateConnection makes the raw
 * connection, AddVersion wraps it in the cloud protocol-version layer, and CreateJsonRpcChannel
 * puts the JSON-RPC channel on whatever decorated connection exists at that point. The device id,
 * connection type and direct-method timeout are only passed on to the raw connection.
 */
using callerio.biOnyx.Device.DeviceCommunication;
using callerio.biOnyx.Device.DeviceCommunication.Clients;
using callerio.biOnyx.Device.DeviceCommunication.Decorators;
using callerio.biOnyx.Mobile.Core.Services.DirectMessagingToDevice;
using callerio.biOnyx.Shared.Models.IoT.Messages;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace callerio.biOnyx.Mobile.Core.CloudApiDeviceCommunication
{
    public class CloudApiDeviceConnectionBuilder : StandardConnectionBuilder
    {
        private readonly ILoggerFactory loggerFactory;
        private readonly IDirectMessagingToDeviceServiceClient directMessagingToDeviceServiceClient;
        private readonly string deviceId;
        private readonly CloudApiDeviceConnectionType type;
        private readonly int directMethodTimeout;

        public CloudApiDeviceConnectionBuilder(
            IDirectMessagingToDeviceServiceClient directMessagingToDeviceServiceClient,
            string deviceId,
            CloudApiDeviceConnectionType type,
            int directMethodTimeout,
            ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            this.directMessagingToDeviceServiceClient = directMessagingToDeviceServiceClient;
            this.deviceId = deviceId;
            this.type = type;
            this.directMethodTimeout = directMethodTimeout;

            // The logger factory is the only constructor argument that is checked here, because
            // every build step creates loggers or clients from it.
            this.loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
        }

        public override IConnectionBuilder AddVersion(int apiVersion)
        {
            // Wraps the current DecoratedConnection, so CreateConnection must run first. If it has
            // not run, the decorator receives whatever DecoratedConnection holds at that moment.
            this.DecoratedConnection = (ICommunication)ProtocolVersion.CreateProtocolVersion4Cloud(this.DecoratedConnection, apiVersion, this.loggerFactory.CreateLogger<ProtocolVersion>());
            return this;
        }

        public override IJsonRpcChannelClient CreateJsonRpcChannel()
        {
            // The channel is built over the decorated connection, so any version decoration has to
            // be added before this call.
            this.JsonRpcChannelClient = new JsonRpcChannelClient(this.loggerFactory, this.DecoratedConnection, false);
            return this.JsonRpcChannelClient;
        }

        public override IConnectionBuilder CreateConnection()
        {
            // The raw connection uses the CloudApi message type together with the stored device
            // id, connection type and timeout.
            this.RawConnection = (ICommunication)new CloudApiDeviceConnection(this.directMessagingToDeviceServiceClient, this.deviceId, this.type, IoTMessageType.CloudApi, this.directMethodTimeout, this.loggerFactory.CreateLogger<CloudApiDeviceConnection>());
            // Both properties start as the same object; later decorators only replace
            // DecoratedConnection, so RawConnection stays the bare connection.
            this.DecoratedConnection = this.RawConnection;
            return this;
        }

        public override IConnectionBuilder CreateTlsConnection(string caCertChain = null, IEnumerable<string> serialNumbers = null) 
        { 
            throw new NotImplementedException();
        }
    }
}
