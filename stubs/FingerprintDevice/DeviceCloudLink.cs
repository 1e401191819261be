// Stands in for the fingerprint device's link to the cloud (its IoT hub connection): while the
// device is onboarded in cloud mode and on Wi-Fi, each unit of the combination (the controller and
// the fingerprint unit, by serial number) takes the direct messages the app sent it through the
// cloud ("devices/{serial}/messages" of the cloud stand-in) and posts its answer. A "queryMsg" on
// the cloud channel is read with 001's protocol version for the cloud and Encrypter (the system
// keys the device holds, the unit's serial number) and answered by the device's JSON-RPC handler.
// The cloud's own commands (the Wi-Fi scan and change, the removal of a deleted finger) come as the JSON-RPC method and its
// parameters and are answered by the same handler; so does the start of a firmware update, for which the unit fetches
// the image named from the cloud and takes it as one sent over Bluetooth. Each unit also reports the firmware it runs itself and the Wi-Fi network it is on,
// the fingerprint unit also the brightness of its lights ("devices/{serial}/report"), when they change, and now and then, as the cloud may have restarted.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using callerio.biOnyx.Device.DeviceCommunication;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.StartLocalUpdate;
using callerio.biOnyx.Device.DeviceCommunication.Decorators;
using callerio.biOnyx.Shared.FirmwareImages;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.Encryption;
using callerio.biOnyx.Shared.Models.IoT.Messages;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FingerprintDevice
{
    internal sealed class DeviceCloudLink : IDisposable
    {
        private static readonly TimeSpan AnswerTime = TimeSpan.FromSeconds(10);
        private static readonly TimeSpan OfflineWait = TimeSpan.FromSeconds(1);
        private static readonly TimeSpan ReportAgain = TimeSpan.FromSeconds(30);

        /// <summary>
        /// How long a unit takes to install the firmware the cloud gave it before it runs it.
        /// </summary>
        private static readonly TimeSpan InstallTime = TimeSpan.FromSeconds(5);

        /// <summary>
        /// The cloud's own command that starts an update to the image it names ("url", of version "upvers").
        /// </summary>
        private const string UpdateCommand = "startCloudUpdate";

        /// <summary>
        /// The largest chunk the device takes of an update image.
        /// </summary>
        private const int UpdateChunkSize = 4096;

        /// <summary>
        /// The cloud's own commands, which it sends as the JSON-RPC method and its parameters: the
        /// Wi-Fi scan and change the app asks of the cloud while the device is online, and the
        /// removal of the fingers deleted in the cloud.
        /// </summary>
        private static readonly string[] CloudCommands = { "getAvailableWifis", "setWifiSettings", "deleteAP" };

        private readonly DeviceState state;
        private readonly DeviceCommandHandler commands;
        private readonly ILoggerFactory loggerFactory;
        private readonly ILogger logger;
        private readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromMinutes(1) };
        private readonly CancellationTokenSource stop = new CancellationTokenSource();

        /// <summary>
        /// The units of the device take one update at a time (they share its update memory).
        /// </summary>
        private readonly SemaphoreSlim updating = new SemaphoreSlim(1);

        public DeviceCloudLink(DeviceState state, DeviceCommandHandler commands, ILoggerFactory loggerFactory)
        {
            this.state = state;
            this.commands = commands;
            this.loggerFactory = loggerFactory;
            logger = loggerFactory.CreateLogger("FingerprintDevice.Cloud");
            foreach (string unit in new[] { state.SerialNumber, state.FingerprintUnitSerialNumber }.Distinct())
            {
                _ = Task.Run(() => RunAsync(unit, stop.Token));
                _ = Task.Run(() => ReportAsync(unit, stop.Token));
            }
        }

        public void Dispose()
        {
            stop.Cancel();
            http.Dispose();
        }

        /// <summary>
        /// The cloud's address while the device is online (on Wi-Fi, onboarded, not in local
        /// mode), else null.
        /// </summary>
        private Uri Cloud
        {
            get
            {
                lock (state.Gate)
                {
                    return state.IsOnboarded && !state.IsLocalMode && state.WifiConnected ? state.Options.CloudUri : null;
                }
            }
        }

        private async Task RunAsync(string unit, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    Uri cloud = Cloud;
                    if (cloud == null)
                    {
                        await Task.Delay(OfflineWait, token).ConfigureAwait(false);
                        continue;
                    }

                    using HttpResponseMessage response = await http.GetAsync(new Uri(cloud, $"devices/{unit}/messages"), token).ConfigureAwait(false);
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        continue;
                    }

                    var message = JsonConvert.DeserializeObject<Message>(await response.Content.ReadAsStringAsync(token).ConfigureAwait(false));
                    QueryMsgResponse answer = await AnswerAsync(unit, message).ConfigureAwait(false);
                    using var content = new StringContent(JsonConvert.SerializeObject(answer), Encoding.UTF8, "application/json");
                    (await http.PostAsync(new Uri(cloud, $"devices/{unit}/messages/{message.Id}"), content, token).ConfigureAwait(false)).Dispose();
                }
                catch (OperationCanceledException) when (token.IsCancellationRequested)
                {
                    return;
                }
                catch (Exception e)
                {
                    // The cloud is out of reach: the device tries again a moment later.
                    logger.LogDebug(e, "Cloud link of {Unit} failed", unit);
                    await Task.Delay(OfflineWait, token).ContinueWith(_ => { }, TaskScheduler.Default).ConfigureAwait(false);
                }
            }
        }

        private async Task ReportAsync(string unit, CancellationToken token)
        {
            string reported = null;
            DateTime reportedAt = DateTime.MinValue;
            while (!token.IsCancellationRequested)
            {
                try
                {
                    Uri cloud = Cloud;
                    string report = Report(unit);
                    if (cloud != null && (report != reported || DateTime.UtcNow - reportedAt > ReportAgain))
                    {
                        using var content = new StringContent(report, Encoding.UTF8, "application/json");
                        using HttpResponseMessage response = await http.PostAsync(new Uri(cloud, $"devices/{unit}/report"), content, token).ConfigureAwait(false);
                        if (response.IsSuccessStatusCode)
                        {
                            reported = report;
                            reportedAt = DateTime.UtcNow;
                        }
                    }

                    await Task.Delay(OfflineWait, token).ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (token.IsCancellationRequested)
                {
                    return;
                }
                catch (Exception e)
                {
                    logger.LogDebug(e, "Report of {Unit} failed", unit);
                    await Task.Delay(OfflineWait, token).ContinueWith(_ => { }, TaskScheduler.Default).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// The firmware version the unit runs, the network the device is on and the signal strength it
        /// receives there; for the fingerprint unit also the brightness of its lights set for each
        /// signaling state.
        /// </summary>
        private string Report(string unit)
        {
            lock (state.Gate)
            {
                var network = state.VisibleWifiNetworks.FirstOrDefault(n => string.Equals(n.Ssid, state.WifiSsid, StringComparison.Ordinal));
                string version = unit == state.SerialNumber ? state.SoftwareVersion : state.FingerprintUnitSoftwareVersion;
                JToken signaling = unit == state.FingerprintUnitSerialNumber ? JObject.FromObject(state.Signalization) : null;
                return new JObject { ["fwVersion"] = version, ["ssid"] = state.WifiSsid, ["rssi"] = network?.Rssi, ["signaling"] = signaling }.ToString(Formatting.None);
            }
        }

        /// <summary>
        /// The command travels as Base64 of the Base64 text of the channel's bytes; the answer goes
        /// back the same way, the text ending in the device's zero byte.
        /// </summary>
        private async Task<QueryMsgResponse> AnswerAsync(string unit, Message message)
        {
            if (message.Method == UpdateCommand && message.Payload?.CommandData != null)
            {
                var update = JObject.Parse(message.Payload.CommandData);
                _ = Task.Run(() => UpdateAsync(unit, new Uri((string)update["url"]), (string)update["upvers"]));
                return new QueryMsgResponse { IsSuccessful = true, Result = new QueryMsgResult { msgResult = "{}" } };
            }

            if (CloudCommands.Contains(message.Method))
            {
                var request = new JObject { ["id"] = 1, ["method"] = message.Method, ["params"] = message.Payload?.CommandData == null ? null : JObject.Parse(message.Payload.CommandData) };
                var reply = JObject.Parse(commands.Handle(request.ToString(Formatting.None), null));
                return reply["result"] == null
                    ? new QueryMsgResponse { IsSuccessful = false }
                    : new QueryMsgResponse { IsSuccessful = true, Result = new QueryMsgResult { msgResult = reply["result"].ToString(Formatting.None) } };
            }

            if (message.Method != "queryMsg" || message.Payload?.Channel != (int)IoTMessageType.CloudApi)
            {
                return new QueryMsgResponse { IsSuccessful = false };
            }

            // The answer is sealed with the keys the command came with (a factory reset forgets them).
            JToken keyDocument;
            lock (state.Gate)
            {
                keyDocument = state.SystemKeyDocument;
            }

            var keys = new DeviceSystemKeys(new DeviceState(state.Options) { SystemKeyDocument = keyDocument });
            var link = new MessageLink();
            var version = ProtocolVersion.CreateProtocolVersion4Cloud(link, state.Options.ApiVersion, loggerFactory.CreateLogger<ProtocolVersion>());
            var encrypted = new Encrypter(version, keys, EncryptionDataProvider.CreateEncryptionData(unit), loggerFactory.CreateLogger<Encrypter>(), true);
            var report = new EnrollmentReport(this, unit);
            using var endpoint = new DeviceLinkSession.ChannelEndpoint(encrypted, report, commands, loggerFactory);
            report.Context = endpoint;
            byte[] command = Convert.FromBase64String(Encoding.UTF8.GetString(Convert.FromBase64String(message.Payload.CommandData)));
            link.Receive(command);
            if (await Task.WhenAny(link.Answer, Task.Delay(AnswerTime)).ConfigureAwait(false) != link.Answer)
            {
                return new QueryMsgResponse { IsSuccessful = false };
            }

            byte[] text = Encoding.UTF8.GetBytes(Convert.ToBase64String(link.Answer.Result) + "\0");
            return new QueryMsgResponse { IsSuccessful = true, Result = new QueryMsgResult { msgResult = Convert.ToBase64String(text) } };
        }

        /// <summary>
        /// The unit fetches the image from the cloud and takes it as one sent over Bluetooth: the
        /// update starts with its header, the image comes in chunks on the unit's update channel,
        /// and the version the cloud named is authorized once it is installed; the unit then runs
        /// it (a fingerprint unit restarts the device, so that the controller runs with it), which
        /// the unit's next report tells the cloud.
        /// </summary>
        private async Task UpdateAsync(string unit, Uri image, string version)
        {
            var context = new CloudUpdate { Position = unit == state.SerialNumber ? 0 : FirmwareUpdateService.FingerprintUnitPosition };
            await updating.WaitAsync(stop.Token).ConfigureAwait(false);
            try
            {
                byte[] file = await http.GetByteArrayAsync(image, stop.Token).ConfigureAwait(false);
                CombinedUpdateFile update = await new CombinedUpdateFileReaderV2().ReadAsync(new MemoryStream(file), stop.Token).ConfigureAwait(false);
                var started = Call("startLocalUpdate", new JObject { ["header"] = Convert.ToBase64String(update.Header.ToArray()), ["upvers"] = update.UpdateVersion.ToString(), ["maxChunkSize"] = UpdateChunkSize }, context)
                    .ToObject<StartLocalUpdateResult>();
                for (int at = started.FromFilePos, chunk = 0; at < started.ToFilePos; at += started.ChunkSize, chunk++)
                {
                    var data = new byte[2 + Math.Min(started.ChunkSize, started.ToFilePos - at)];
                    BinaryPrimitives.WriteUInt16BigEndian(data, (ushort)chunk);
                    file.AsSpan(at, data.Length - 2).CopyTo(data.AsSpan(2));
                    commands.ReceiveUpdateChunk(context.Position, data);
                }

                await Task.Delay(InstallTime, stop.Token).ConfigureAwait(false);
                Call("authorizeUpdate", new JObject { ["upvers"] = version }, context);
                if (context.Position == FirmwareUpdateService.FingerprintUnitPosition)
                {
                    Call("restartDevice", null, context);
                }

                logger.LogInformation("Unit {Unit} runs firmware {Version} from the cloud", unit, version);
            }
            catch (Exception e) when (!stop.IsCancellationRequested)
            {
                logger.LogWarning(e, "Update of {Unit} from the cloud failed", unit);
            }
            finally
            {
                updating.Release();
            }
        }

        /// <summary>
        /// Runs one of the device's commands on the unit; its result, or an exception with its error.
        /// </summary>
        private JToken Call(string method, JObject parameters, ICommandContext context)
        {
            var reply = JObject.Parse(commands.Handle(new JObject { ["id"] = 1, ["method"] = method, ["params"] = parameters }.ToString(Formatting.None), context));
            return reply["result"] ?? throw new InvalidOperationException($"{method}: {reply["error"]?["message"]}");
        }

        /// <summary>
        /// The enrollment progress goes to the cloud, which answers with what the device is to do
        /// with the enrollment (confirm the template, quit), if anything.
        /// </summary>
        private async Task<bool> ReportEnrollmentAsync(string unit, byte[] notification, ICommandContext context)
        {
            Uri cloud = Cloud;
            if (cloud == null)
            {
                return false;
            }

            using var content = new ByteArrayContent(notification);
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
            using HttpResponseMessage response = await http.PostAsync(new Uri(cloud, $"devices/{unit}/enrollment"), content, stop.Token).ConfigureAwait(false);
            string command = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (response.IsSuccessStatusCode && !string.IsNullOrWhiteSpace(command))
            {
                commands.Handle(command, context);
            }

            return response.IsSuccessStatusCode;
        }

        private sealed class EnrollmentReport : ICommunication
        {
            private readonly DeviceCloudLink link;
            private readonly string unit;

            public EnrollmentReport(DeviceCloudLink link, string unit)
            {
                this.link = link;
                this.unit = unit;
            }

            public event EventHandler<DataReceivedEventArgs> DataReceivedHandler;

            public ICommandContext Context { get; set; }

            public bool Send(byte[] data) => SendAsync(data).GetAwaiter().GetResult();

            public Task<bool> SendAsync(byte[] data) => link.ReportEnrollmentAsync(unit, data, Context);

            public Task ConnectAsync() => Task.CompletedTask;

            public void Dispose()
            {
            }
        }

        /// <summary>
        /// An update the cloud started on a unit: the unit restarts into its new firmware on its own,
        /// its link to the cloud coming back at once.
        /// </summary>
        private sealed class CloudUpdate : ICommandContext
        {
            public int Position { get; init; }

            public void SendEnrollmentNotification(string json)
            {
            }

            public void RestartAfterAnswer()
            {
            }
        }

        private sealed class Message
        {
            public Guid Id { get; set; }

            public string Method { get; set; }

            public QueryMsgCommandDTO Payload { get; set; }
        }

        /// <summary>
        /// One direct message: the command it carried in, the first bytes sent back as its answer.
        /// </summary>
        private sealed class MessageLink : ICommunication
        {
            private readonly TaskCompletionSource<byte[]> answer = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);

            public event EventHandler<DataReceivedEventArgs> DataReceivedHandler;

            public Task<byte[]> Answer => answer.Task;

            public void Receive(byte[] data) => DataReceivedHandler?.Invoke(this, new DataReceivedEventArgs { Payload = data });

            public bool Send(byte[] data) => answer.TrySetResult(data);

            public Task<bool> SendAsync(byte[] data) => Task.FromResult(Send(data));

            public Task ConnectAsync() => Task.CompletedTask;

            public void Dispose()
            {
            }
        }
    }
}
