/*
 * Runs the device communication stack end to end in memory and checks two pieces of it on their
 * own. LoopbackEnd pairs hand each other bytes synchronously in small chunks. The device side
 * wraps its end in a TLS server with a self-signed certificate and the standard decorators at
 * ApiVersion. The app side builds its Bluetooth LE connection on the other end. The two async
 * tests drive a JSON-RPC call and a backup-firmware channel across this link. The two sync tests
 * check how the Partitioner reassembles packets and that an UpdateConnectionBuilder hands out its
 * JSON-RPC channel only once.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using callerio.biOnyx.Device.DeviceCommunication;
using callerio.biOnyx.Device.DeviceCommunication.Decorators;
using callerio.biOnyx.Device.DeviceCommunication.SerialProtocol;
using callerio.biOnyx.Device.DeviceCommunication.Streams;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace callerio.biOnyx.Tests.Device
{
    public class DeviceChannelStackTests
    {
        /// <summary>
        /// Both ends of each stack are built with this one API version.
        /// </summary>
        private const int ApiVersion = 9;

        /// <summary>
        /// One end of an in-memory link: what one end sends arrives at the other in chunks of at
        /// most 185 bytes, as over Bluetooth LE.
        /// </summary>
        private sealed class LoopbackEnd : IStreamInterface
        {
            /// <summary>
            /// A message of 400 bytes arrives as chunks of 185, 185 and 30 bytes.
            /// </summary>
            private const int ChunkSize = 185;

            /// <summary>
            /// Must be set on both ends before anything is sent, because SendData dereferences it
            /// for every chunk.
            /// </summary>
            public LoopbackEnd Peer { get; set; }

            public event EventHandler<DataReceivedEventArgs> DataReceivedHandler;

            public bool SendData(byte[] data)
            {
                // Empty data runs no iteration, so the peer gets no event, yet the send still
                // reports true.
                for (int offset = 0; offset < data.Length; offset += ChunkSize)
                {
                    var chunk = data.Skip(offset).Take(ChunkSize).ToArray();
                    // The peer's handler runs on the sender's own call stack, so a send returns
                    // only after every receiver in the peer's chain has processed every chunk.
                    Peer.DataReceivedHandler?.Invoke(Peer, new DataReceivedEventArgs { Payload = chunk });
                }

                return true;
            }

            /// <summary>
            /// The whole delivery has already happened by the time the completed task is returned.
            /// </summary>
            public Task<bool> SendDataAsync(byte[] data, CancellationToken token = default) => Task.FromResult(SendData(data));

            public Task ConnectAsync() => Task.CompletedTask;

            public void CleanUp()
            {
            }

            public void Dispose()
            {
            }
        }

        [Fact]
        public async Task JsonRpcRequestAndAnswerCrossTheBleStack()
        {
            ILoggerFactory loggerFactory = NullLoggerFactory.Instance;
            var appEnd = new LoopbackEnd();
            // Both Peer links are wired before either stack is built, so the first send cannot
            // find a null peer.
            var deviceEnd = new LoopbackEnd { Peer = appEnd };
            appEnd.Peer = deviceEnd;

            // The device's end: TLS server with its own certificate, then the same decorators.
            using var rsa = RSA.Create(2048);
            // The certificate is valid from a day back to a day ahead, so small clock offsets on
            // the test machine do not reject it.
            var request = new CertificateRequest("CN=FP-0001", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
            var tlsServer = new TlsStreamDecoratorServer(deviceEnd, new X509Certificate2Collection(certificate), null,
                loggerFactory.CreateLogger<TlsStreamDecoratorBase>());
            var device = CommunicationManager.AddStandardDecorators(
                new StandardConnectionBuilder(new IStreamToICommunicationMiniProtocol(tlsServer), loggerFactory), ApiVersion);
            using var deviceChannel = device.RegisterClientChannel(LogicChannelType.JsonRpcToSlaveServer);

            // Random SSIDs compress badly, so the answer still needs several packets of the partitioner.
            var ssids = Enumerable.Range(0, 80).Select(_ => Convert.ToBase64String(RandomNumberGenerator.GetBytes(24))).ToArray();
            // Captures the first request the device sees; TrySetResult keeps a repeated call from
            // throwing.
            var received = new TaskCompletionSource<JObject>();
            deviceChannel.DataReceivedHandler += (sender, e) =>
            {
                var call = JObject.Parse(Encoding.UTF8.GetString(e.Payload));
                received.TrySetResult(call);
                var answer = new JObject
                {
                    ["id"] = call["id"],
                    ["result"] = new JObject
                    {
                        ["networks"] = new JArray(ssids.Select(ssid => new JObject { ["ssid"] = ssid, ["security"] = "WPA2", ["rssi"] = "-60" })),
                    },
                };
                // The reply is sent from another task, so the handler returns to the delivery
                // chain that invoked it before the reply travels back the other way.
                _ = Task.Run(() => deviceChannel.SendAsync(Encoding.UTF8.GetBytes(answer.ToString())));
            };
            // Starts the device's half of the handshake before the app side exists; it is awaited
            // last so that a failed handshake still fails the test.
            var deviceHandshake = deviceChannel.ConnectAsync();

            // The app's end, as it connects to a device over Bluetooth LE.
            var app = CommunicationManager.CreateBleConnection(ApiVersion, loggerFactory, appEnd, null, null);
            using var client = app.CreateJsonRpcChannel();

            // WaitAsync throws a TimeoutException after 20 seconds instead of letting a stalled
            // link hang the test.
            var result = await client.GetAvailableWifisAsync().WaitAsync(TimeSpan.FromSeconds(20));

            var call = await received.Task;
            Assert.Equal("getAvailableWifis", call.Value<string>("method"));
            // Compares the sequences in order, so the reassembled answer must keep all 80 SSIDs in
            // the sent order.
            Assert.Equal(ssids, result.Networks.Select(network => network.Ssid));
            await deviceHandshake;
        }

        /// <summary>
        /// As a firmware update over Bluetooth LE sets up its channel to the controller's backup
        /// firmware: ConnectToChannel does not wait, the client reports when the link is up.
        /// </summary>
        [Fact]
        public async Task ConnectToChannelBringsTheClientOfTheChannelUp()
        {
            ILoggerFactory loggerFactory = NullLoggerFactory.Instance;
            var appEnd = new LoopbackEnd();
            var deviceEnd = new LoopbackEnd { Peer = appEnd };
            appEnd.Peer = deviceEnd;
            using var rsa = RSA.Create(2048);
            var request = new CertificateRequest("CN=FP-0001", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
            var device = CommunicationManager.AddStandardDecorators(new StandardConnectionBuilder(new IStreamToICommunicationMiniProtocol(
                new TlsStreamDecoratorServer(deviceEnd, new X509Certificate2Collection(certificate), null, loggerFactory.CreateLogger<TlsStreamDecoratorBase>())),
                loggerFactory), ApiVersion);
            using var deviceChannel = device.RegisterClientChannel(LogicChannelType.OuterBackUpFirmware);
            var received = new TaskCompletionSource<byte[]>();
            deviceChannel.DataReceivedHandler += (sender, e) => received.TrySetResult(e.Payload);
            var deviceHandshake = deviceChannel.ConnectAsync();

            var app = CommunicationManager.CreateBleConnection(ApiVersion, loggerFactory, appEnd, null, null);
            using var clientOuter = app.RegisterClientChannel(LogicChannelType.OuterBackUpFirmware);
            // The channel is only registered here, so it must not report a link yet.
            Assert.False(clientOuter.IsClientConnected);

            // Returns without waiting, so the link comes up only afterwards.
            app.ConnectToChannel(LogicChannelType.OuterBackUpFirmware);
            await deviceHandshake.WaitAsync(TimeSpan.FromSeconds(20));
            // Polls at most 200 times 50 ms, which is 10 seconds, and leaves the loop as soon as
            // the client reports the link.
            for (int i = 0; i < 200 && !clientOuter.IsClientConnected; i++)
            {
                await Task.Delay(50);
            }

            Assert.True(clientOuter.IsClientConnected);
            Assert.Equal(LogicChannelType.OuterBackUpFirmware, clientOuter.LogicChannelType);
            await clientOuter.SendAsync(new byte[] { 1, 2, 3 });
            Assert.Equal(new byte[] { 1, 2, 3 }, await received.Task.WaitAsync(TimeSpan.FromSeconds(20)));
        }

        [Fact]
        public void PartitionerDropsAMessageWhoseMiddlePacketWasLost()
        {
            var data = Enumerable.Range(0, 50).Select(i => (byte)i).ToArray();
            // Sender and receiver use the same size of 20, and the assertion below pins the 50
            // bytes to three packets.
            var packets = new Partitioner(null, NullLoggerFactory.Instance, 20).ProcessSendData(data).ToList();
            var receiver = new Partitioner(null, NullLoggerFactory.Instance, 20);

            Assert.Equal(3, packets.Count);
            Assert.Null(receiver.ProcessReceivedData(packets[0]));
            // The last packet arrives right after the first with no middle packet, which yields
            // null and drops the partial message.
            Assert.Null(receiver.ProcessReceivedData(packets[2]));
            // After the drop, a fresh first packet starts the message anew.
            Assert.Null(receiver.ProcessReceivedData(packets[0]));
            Assert.Null(receiver.ProcessReceivedData(packets[1]));
            // Only the complete run 0, 1, 2 returns the original 50 bytes.
            Assert.Equal(data, receiver.ProcessReceivedData(packets[2]));
        }

        [Fact]
        public void TheUpdateChannelIsCreatedOnceOnItsSplitter()
        {
            var appEnd = new LoopbackEnd();
            appEnd.Peer = new LoopbackEnd { Peer = appEnd };
            var builder = new UpdateConnectionBuilder(new IStreamToICommunicationMiniProtocol(appEnd), NullLoggerFactory.Instance);
            // The splitter has to be added before a channel can be created on it.
            builder.AddProtocolSplitter();

            using var first = builder.CreateJsonRpcChannel();

            Assert.NotNull(first);
            // Once the splitter already carries a JSON-RPC channel, a second request yields null
            // instead of a new channel.
            Assert.Null(builder.CreateJsonRpcChannel());
        }
    }
}
