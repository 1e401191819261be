// Stands in for the fingerprint device's protocol stack on one Bluetooth connection: TLS as server
// with the device certificate, then partitioner, compressor and protocol version as the app stacks
// them (001's own classes), the channel splitter and the channels the device serves, among them
// the fingerprint unit's own stack inside the controller's virtual fingerprint channel.
using System;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using callerio.biOnyx.Device.DeviceCommunication;
using callerio.biOnyx.Device.DeviceCommunication.Clients;
using callerio.biOnyx.Device.DeviceCommunication.Decorators;
using callerio.biOnyx.Device.DeviceCommunication.Streams;
using callerio.biOnyx.Shared.Models.Encryption;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using Shiny.BluetoothLE.Radio;

namespace FingerprintDevice
{
    internal sealed class DeviceLinkSession : IDisposable
    {
        /// <summary>
        /// How long the device still keeps the link after answering a restart.
        /// </summary>
        private static readonly TimeSpan RestartDelay = TimeSpan.FromMilliseconds(500);

        private readonly ILogger logger;
        private readonly GattLink link;
        private readonly IConnectionBuilder controllerStack;
        private readonly ChannelEndpoint controller;
        private readonly ChannelEndpoint fingerprintUnit;
        private readonly ChannelEndpoint secure;
        private readonly Client[] updateChannels;
        private readonly Client sharedDocuments;
        private readonly DeviceCommandHandler commands;
        private readonly DeviceState state;

        public DeviceLinkSession(SimulatedPeripheral peripheral, SimulatedGattCharacteristic writeCharacteristic, SimulatedGattCharacteristic notifyCharacteristic,
                                 X509Certificate2 certificate, DeviceState state, DeviceCommandHandler commands, ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger("FingerprintDevice.Link");
            this.commands = commands;
            this.state = state;
            link = new GattLink(peripheral, writeCharacteristic, notifyCharacteristic);
            var tls = new TlsStreamDecoratorServer(link, new X509Certificate2Collection(certificate), null, loggerFactory.CreateLogger<TlsStreamDecoratorBase>());
            controllerStack = CommunicationManager.AddStandardDecorators(
                new StandardConnectionBuilder(new IStreamToICommunicationMiniProtocol(tls), loggerFactory), state.Options.ApiVersion);
            controller = new ChannelEndpoint(controllerStack, commands, loggerFactory) { Restart = () => Restart(peripheral) };

            // A device that holds a system key also answers end-to-end encrypted commands on the
            // secure JSON-RPC channel (as the app reaches a device that lost its Wi-Fi).
            var systemKeys = new DeviceSystemKeys(state);
            if (systemKeys.HasKeys)
            {
                var encrypted = new Encrypter(controllerStack.RegisterClientChannel(LogicChannelType.JsonRpcToSlaveServerSecure), systemKeys,
                    EncryptionDataProvider.CreateEncryptionData(state.SerialNumber), loggerFactory.CreateLogger<Encrypter>(), true);
                secure = new ChannelEndpoint(encrypted, null, commands, loggerFactory) { Restart = () => Restart(peripheral) };
            }

            // The fingerprint unit of the combination answers inside the controller's channel to it,
            // with its own protocol version header and splitter.
            var fingerprintStack = new StandardConnectionBuilder(controllerStack.RegisterClientChannel(LogicChannelType.VirtualBleFingerprint), loggerFactory);
            fingerprintStack.AddVersion(state.Options.ApiVersion);
            fingerprintStack.AddProtocolSplitter();
            fingerprintUnit = new ChannelEndpoint(fingerprintStack, commands, loggerFactory) { Restart = () => Restart(peripheral), Position = FirmwareUpdateService.FingerprintUnitPosition };

            updateChannels = new[]
            {
                controllerStack.RegisterClientChannel(LogicChannelType.UpdateLc2),
                controllerStack.RegisterClientChannel(LogicChannelType.UpdateLc3),
                controllerStack.RegisterClientChannel(LogicChannelType.UpdateLc4),
            };
            foreach (Client channel in updateChannels)
            {
                channel.DataReceivedHandler += OnUpdateChunk;
            }

            sharedDocuments = controllerStack.RegisterClientChannel(LogicChannelType.SharedDocSyncRequest);
            sharedDocuments.DataReceivedHandler += OnSharedDocument;
        }

        /// <summary>
        /// Waits (in the background) for the app's TLS handshake.
        /// </summary>
        public void Start()
        {
            _ = Task.Run(async () =>
            {
                try
                {
                    await controller.ConnectAsync().ConfigureAwait(false);
                    logger.LogDebug("TLS session with the app is up");
                }
                catch (Exception e)
                {
                    logger.LogWarning(e, "TLS handshake with the app failed");
                }
            });
        }

        public void Dispose()
        {
            foreach (Client channel in updateChannels)
            {
                channel.DataReceivedHandler -= OnUpdateChunk;
            }

            sharedDocuments.DataReceivedHandler -= OnSharedDocument;
            fingerprintUnit.Dispose();
            secure?.Dispose();
            controller.Dispose();
            controllerStack.Splitter?.Dispose();
        }

        /// <summary>
        /// The device reboots a moment after its answer went out, which drops the link.
        /// </summary>
        private static void Restart(SimulatedPeripheral peripheral)
            => _ = Task.Delay(RestartDelay).ContinueWith(_ => peripheral.Disconnect(), TaskScheduler.Default);

        private void OnUpdateChunk(object sender, DataReceivedEventArgs e) => commands.ReceiveUpdateChunk(Array.IndexOf(updateChannels, sender), e.Payload);

        /// <summary>
        /// Takes the keys the app sets in the shared document (the device rules).
        /// </summary>
        private void OnSharedDocument(object sender, DataReceivedEventArgs e)
        {
            try
            {
                var message = JObject.Parse(Encoding.UTF8.GetString(e.Payload).TrimEnd('\0'));
                lock (state.Gate)
                {
                    DeviceStateFile.Load(state);
                    if (message["set"] is JObject set)
                    {
                        state.SharedDocument.Merge(set, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
                    }

                    state.SharedDocumentChecksum = message.Value<string>("checksum");
                    DeviceStateFile.Save(state);
                }
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "Shared document message is not readable");
            }
        }

        /// <summary>
        /// The JSON-RPC channel and the enrollment notification channel of one stack (also of the
        /// cloud link's messages); requests are answered one after another, in the order they came.
        /// </summary>
        internal sealed class ChannelEndpoint : ICommandContext, IDisposable
        {
            private readonly object queueGate = new object();
            private readonly ICommunication jsonRpc;
            private readonly ICommunication enrollmentNotifications;
            private readonly DeviceCommandHandler commands;
            private readonly ILogger logger;
            private Task queue = Task.CompletedTask;

            public ChannelEndpoint(IConnectionBuilder stack, DeviceCommandHandler commands, ILoggerFactory loggerFactory)
                : this(stack.RegisterClientChannel(LogicChannelType.JsonRpcToSlaveServer), stack.RegisterClientChannel(LogicChannelType.EnrollmentNotifications), commands, loggerFactory)
            {
            }

            /// <summary>
            /// Without an enrollment channel, enrollment progress is only polled.
            /// </summary>
            public ChannelEndpoint(ICommunication jsonRpc, ICommunication enrollmentNotifications, DeviceCommandHandler commands, ILoggerFactory loggerFactory)
            {
                this.commands = commands;
                logger = loggerFactory.CreateLogger("FingerprintDevice.JsonRpc");
                this.jsonRpc = jsonRpc;
                this.enrollmentNotifications = enrollmentNotifications;
                jsonRpc.DataReceivedHandler += OnRequest;
            }

            /// <summary>
            /// What a restart command does to the link.
            /// </summary>
            public Action Restart { get; set; }

            /// <summary>
            /// The unit the link reaches (0 the controller).
            /// </summary>
            public int Position { get; set; }

            public Task ConnectAsync() => jsonRpc.ConnectAsync();

            public void RestartAfterAnswer() => Enqueue(() =>
            {
                Restart?.Invoke();
                return Task.CompletedTask;
            });

            public void SendEnrollmentNotification(string json)
            {
                if (enrollmentNotifications != null)
                {
                    Enqueue(() => enrollmentNotifications.SendAsync(Encoding.UTF8.GetBytes(json)));
                }
            }

            public void Dispose()
            {
                jsonRpc.DataReceivedHandler -= OnRequest;
                if (jsonRpc is Client client)
                {
                    client.Dispose();
                }

                (enrollmentNotifications as Client)?.Dispose();
            }

            private void OnRequest(object sender, DataReceivedEventArgs e)
            {
                string request = Encoding.UTF8.GetString(e.Payload);
                Enqueue(async () =>
                {
                    string reply = commands.Handle(request, this);
                    if (reply != null)
                    {
                        await jsonRpc.SendAsync(Encoding.UTF8.GetBytes(reply)).ConfigureAwait(false);
                    }
                });
            }

            private void Enqueue(Func<Task> work)
            {
                lock (queueGate)
                {
                    queue = queue.ContinueWith(
                        async _ =>
                        {
                            try
                            {
                                await work().ConfigureAwait(false);
                            }
                            catch (Exception ex)
                            {
                                logger.LogError(ex, "Sending to the app failed");
                            }
                        },
                        CancellationToken.None,
                        TaskContinuationOptions.None,
                        TaskScheduler.Default).Unwrap();
                }
            }
        }
    }
}
