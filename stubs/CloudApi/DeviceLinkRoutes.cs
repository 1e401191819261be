// Part of the cloud API stand-in: the devices' side of direct messages (the IoT hub's direct
// methods). A direct message the app sends to a device waits here until the device, over its own
// link (the device stand-in asks "devices/{deviceId}/messages" while it is online), takes it and
// posts its answer, or until the message's timeout has passed. The cloud only passes the message
// and the answer on; what they carry is end-to-end encrypted between the app and the device.
// A device counts as online while it polls; it reports its firmware version and Wi-Fi network
// ("devices/{deviceId}/report") when they change. The cloud's own commands to a device (its Wi-Fi
// scan and change, the start of a firmware update) travel the same way, as the JSON-RPC method and
// its parameters.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.IoT.Messages;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CloudApi
{
    public sealed class DeviceLinks
    {
        /// <summary>
        /// How long a device's request for its next message is held open.
        /// </summary>
        private static readonly TimeSpan PollTime = TimeSpan.FromSeconds(20);

        private readonly ConcurrentDictionary<string, Channel<DeviceMessage>> queues = new ConcurrentDictionary<string, Channel<DeviceMessage>>(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentDictionary<Guid, TaskCompletionSource<QueryMsgResponse>> waiting = new ConcurrentDictionary<Guid, TaskCompletionSource<QueryMsgResponse>>();

        /// <summary>
        /// Hands the message to the device and waits for its answer; null when none came in time.
        /// </summary>
        public async Task<QueryMsgResponse> SendAsync(string deviceId, SendDirectMessageToDeviceDTO message)
        {
            var answer = new TaskCompletionSource<QueryMsgResponse>(TaskCreationOptions.RunContinuationsAsynchronously);
            var pending = new DeviceMessage { Id = Guid.NewGuid(), Method = message.Method, Payload = message.Payload };
            waiting[pending.Id] = answer;
            Queue(deviceId).Writer.TryWrite(pending);
            int timeout = message.Payload?.Timeout > 0 ? message.Payload.Timeout : 5000;
            Task done = await Task.WhenAny(answer.Task, Task.Delay(timeout)).ConfigureAwait(false);
            waiting.TryRemove(pending.Id, out _);
            return done == answer.Task ? answer.Task.Result : null;
        }

        /// <summary>
        /// Runs one of the cloud's own commands on the device (a JSON-RPC method with its
        /// parameters, not encrypted end to end) and gives its result; null when the device
        /// refused it or gave no answer in time.
        /// </summary>
        public async Task<JToken> CallAsync(string deviceId, string method, JObject parameters)
        {
            var message = new SendDirectMessageToDeviceDTO { Method = method, Payload = new QueryMsgCommandDTO { CommandData = parameters?.ToString(Formatting.None), Timeout = 10000 } };
            QueryMsgResponse answer = await SendAsync(deviceId, message).ConfigureAwait(false);
            return answer?.IsSuccessful == true && answer.Result?.msgResult != null ? JToken.Parse(answer.Result.msgResult) : null;
        }

        public static void Map(WebApplication app)
        {
            var device = app.MapGroup("devices/{deviceId}");

            // The device's next message still waited for, or 204 when none came within the poll time.
            device.MapGet("messages", async (DeviceLinks links, CloudStore store, string deviceId, CancellationToken aborted) =>
            {
                ChannelReader<DeviceMessage> reader = links.Queue(deviceId).Reader;
                using var poll = CancellationTokenSource.CreateLinkedTokenSource(aborted);
                poll.CancelAfter(PollTime);
                DeviceLinkState link = store.Link(deviceId);
                link.PollStarted();
                try
                {
                    while (await reader.WaitToReadAsync(poll.Token).ConfigureAwait(false))
                    {
                        if (reader.TryRead(out DeviceMessage message) && links.waiting.ContainsKey(message.Id))
                        {
                            return Json.Reply(message);
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                }
                finally
                {
                    link.PollEnded();
                }

                return Results.NoContent();
            });

            device.MapPost("report", async (HttpContext context, CloudStore store, string deviceId) =>
            {
                var report = await Json.ReadAsync<DeviceLinkState.Report>(context.Request).ConfigureAwait(false);
                if (report == null)
                {
                    return Results.BadRequest();
                }

                store.Link(deviceId).Reported = report;
                return Results.Ok();
            });

            device.MapPost("messages/{messageId:guid}", async (HttpContext context, DeviceLinks links, Guid messageId) =>
            {
                var response = await Json.ReadAsync<QueryMsgResponse>(context.Request).ConfigureAwait(false);
                return response != null && links.waiting.TryRemove(messageId, out var answer) && answer.TrySetResult(response)
                    ? Results.Ok()
                    : Results.NotFound();
            });
        }

        private Channel<DeviceMessage> Queue(string deviceId) => queues.GetOrAdd(deviceId, _ => Channel.CreateUnbounded<DeviceMessage>());

        public sealed class DeviceMessage
        {
            public Guid Id { get; set; }

            public string Method { get; set; }

            public QueryMsgCommandDTO Payload { get; set; }
        }
    }

    /// <summary>
    /// What the server sees of a device's link: its polls for messages and its last report.
    /// </summary>
    public sealed class DeviceLinkState
    {
        /// <summary>
        /// How long after its last poll a device still counts as online: it polls again at once,
        /// after answering a message (which takes it up to 10 s), or a second after a failed poll.
        /// </summary>
        private static readonly TimeSpan Grace = TimeSpan.FromSeconds(15);

        private int polls;
        private DateTime lastPoll = DateTime.MinValue;
        private DateTime lastPollStarted = DateTime.MinValue;
        private Report reported = new Report();
        private DateTime reportedAt = DateTime.MinValue;
        private string askedSsid;
        private DateTime askedAt;

        public Report Reported
        {
            get
            {
                lock (this)
                {
                    return reported;
                }
            }

            set
            {
                lock (this)
                {
                    reported = value;
                    reportedAt = DateTime.UtcNow;
                }
            }
        }

        /// <summary>
        /// False while a Wi-Fi change asked of the device is pending: until the device polls again
        /// after it and reports the network asked for (with a wrong password it stays off Wi-Fi).
        /// </summary>
        public bool OnNetworkAsked
        {
            get
            {
                lock (this)
                {
                    if (askedSsid != null && lastPollStarted > askedAt && reportedAt > askedAt && reported.Ssid == askedSsid)
                    {
                        askedSsid = null;
                    }

                    return askedSsid == null;
                }
            }
        }

        public string FirmwareVersion => Reported.FirmwareVersion;

        public bool IsOnline
        {
            get
            {
                lock (this)
                {
                    return polls > 0 || DateTime.UtcNow - lastPoll < Grace;
                }
            }
        }

        /// <summary>
        /// When the device was last heard of, null if never.
        /// </summary>
        public DateTime? LastHeartbeat
        {
            get
            {
                lock (this)
                {
                    return polls > 0 ? DateTime.UtcNow : lastPoll == DateTime.MinValue ? null : lastPoll;
                }
            }
        }

        public void PollStarted()
        {
            lock (this)
            {
                polls++;
                lastPollStarted = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Marks a change to the Wi-Fi network <paramref name="ssid"/> asked of the device.
        /// </summary>
        public void WifiAsked(string ssid)
        {
            lock (this)
            {
                askedSsid = ssid;
                askedAt = DateTime.UtcNow;
            }
        }

        public void PollEnded()
        {
            lock (this)
            {
                polls--;
                lastPoll = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// The device's report: the firmware it runs, the Wi-Fi network it is on (its SSID and
        /// the signal strength it receives, in dBm) and its lights' brightness.
        /// </summary>
        public sealed class Report
        {
            [JsonProperty("fwVersion")]
            public string FirmwareVersion { get; set; }

            [JsonProperty("ssid")]
            public string Ssid { get; set; }

            [JsonProperty("rssi")]
            public string Rssi { get; set; }

            /// <summary>
            /// The brightness of the device's lights (percent) set for each signaling state, null when
            /// the device has none.
            /// </summary>
            [JsonProperty("signaling")]
            public Dictionary<int, uint> Signaling { get; set; }
        }
    }
}
