/*
 * Sends device rules to the other end as a shared-document set message. The content is checksummed
 * and flattened to a dictionary, then wrapped with that checksum. The message is serialized as
 * compact JSON, UTF-8 encoded and handed to the link's synchronous Send on a thread-pool task.
 * Cancellation and send errors are logged and come back as false, so callers see only a bool.
 */
namespace callerio.biOnyx.Device.DeviceCommunication.Clients
{
    using Microsoft.Extensions.Logging;
    using System.Text;
    using System.Threading.Tasks;
    using callerio.biOnyx.Shared.Models.IoT.Messages.SharedDocuments;
    using Newtonsoft.Json;
    using System.Threading;
    using System;
    using System.Collections.Generic;
    using callerio.biOnyx.Shared.Helpers;

    public class SharedDocumentChannelClient : ISharedDocumentChannelClient, IChannelClient {
        private readonly ILogger<SharedDocumentChannelClient> channelLogger;
        /// <summary>
        /// Built once per client and reused for every set message.
        /// </summary>
        private readonly ChecksumCalculator checksumCalculator;

        public SharedDocumentChannelClient(
            ILogger<SharedDocumentChannelClient> channelLogger, ICommunication communication) {
            this.channelLogger = channelLogger;
            this.LogicConnection = communication;

            this.checksumCalculator = new ChecksumCalculator(new ChecksumAlgorithmFactory());
        }

        public ICommunication LogicConnection { get; }

        public Task<bool> SetDeviceRulesAsync(DeviceRulesSharedDocumentContent deviceRules) {
            // Gives the send a 30000 ms (30 s) cancellation window.
            using var tokenSource = new CancellationTokenSource(30000);

            return this.SharedDocumentSetAsync(deviceRules, tokenSource.Token);
        }

        private async Task<bool> SharedDocumentSetAsync(ISharedDocumentContent message, CancellationToken token) {
            string checksum = checksumCalculator.Calculate(message);

            // The cast throws if ToDictionary yields another dictionary type; this happens before
            // the try below, so that exception reaches the caller.
            var sharedDocumentSet = new SharedDocumentSetMessage {
                Set = (Dictionary<string, object>)message.ToDictionary(),
                Checksum = checksum,
            };
            return await RunSharedDocumentSetAsync(sharedDocumentSet, token).ConfigureAwait(false);
        }

        private async Task<bool> RunSharedDocumentSetAsync(SharedDocumentSetMessage sharedDocumentSet, CancellationToken token) {
            // The token only stops the task from starting; a Send that is already running is not
            // interrupted.
            Task<bool> sendTask =
                Task.Run(
                    () => SendSharedDocumentMessage(sharedDocumentSet), token);

            try {
                return await sendTask.ConfigureAwait(false);
            }
            catch (OperationCanceledException) {
                // Raised when the task was cancelled before it began.
                channelLogger.LogWarning("RunSharedDocumentSetAsync - Canceled setting shared document via SharedDocumentChannelClient");
                return false;
            }
            catch (Exception ex) {
                channelLogger.LogError(ex, "RunSharedDocumentSetAsync - Error setting shared document via SharedDocumentChannelClient");
                return false;
            }
        }

        private bool SendSharedDocumentMessage(SharedDocumentSetMessage notificationDto) {
            var str = JsonConvert.SerializeObject(notificationDto, Formatting.None);
            // Send's own result is the method's result.
            return this.LogicConnection.Send(Encoding.UTF8.GetBytes(str));
        }
    }
}
