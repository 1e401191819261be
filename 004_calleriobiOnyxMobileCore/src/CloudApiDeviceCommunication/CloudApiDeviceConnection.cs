/*
 * Sends raw byte buffers to one device through a cloud messaging client. Each connection uses one
 * of two paths: a one-way cloud-to-device message, or a "queryMsg" direct call that carries the
 * configured timeout and can return a reply. Send and SendAsync both base64-encode the bytes and
 * then dispatch on the connection type; the direct-call path encodes that text again before
 * sending. A successful reply is unwrapped and raised through DataReceivedHandler before the send
 * returns, so subscribers get the response during the call itself. No connection state is kept:
 * ConnectAsync completes at once, and disposal only drops the event subscribers.
 */
using callerio.biOnyx.Device.DeviceCommunication;
using callerio.biOnyx.Mobile.Core.Services.DirectMessagingToDevice;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.IoT.Messages;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.CloudApiDeviceCommunication
{
    public class CloudApiDeviceConnection : ICommunication, IDisposable
    {
        /// <summary>
        /// Raised only on the direct-call path, and only when the service reports success;
        /// cloud-to-device sends never raise it.
        /// </summary>
        public event EventHandler<DataReceivedEventArgs> DataReceivedHandler;

        private readonly IDirectMessagingToDeviceServiceClient directMessagingToDeviceServiceClient;
        private readonly string deviceId;
        private readonly CloudApiDeviceConnectionType type;
        private readonly IoTMessageType channel;
        /// <summary>
        /// Passed unchanged into each direct-call request; it does not limit how long this class
        /// waits on the client call.
        /// </summary>
        private readonly int timeout;
        private readonly ILogger<CloudApiDeviceConnection> logger;

        public CloudApiDeviceConnection(
            IDirectMessagingToDeviceServiceClient directMessagingToDeviceServiceClient,
            string deviceId,
            CloudApiDeviceConnectionType type,
            IoTMessageType channel,
            int timeout,
            ILogger<CloudApiDeviceConnection> logger)
        {
            this.directMessagingToDeviceServiceClient = directMessagingToDeviceServiceClient;
            this.deviceId = deviceId;
            this.type = type;
            this.channel = channel;
            this.timeout = timeout;
            this.logger = logger;
        }

        public bool Send(byte[] data)
        {
            logger.LogDebug(
                $"{nameof(CloudApiDeviceConnection)}.{nameof(Send)}: handling {(data == null ? "null" : data.Length)} bytes");

            var base64EncodedData = Convert.ToBase64String(data);

            // Any type value other than Cloud2DeviceMessage, including values not listed here,
            // falls through to the direct-call path.
            switch (type)
            {
                case CloudApiDeviceConnectionType.Cloud2DeviceMessage:
                    return HandleSendCloud2DeviceMessage(base64EncodedData, channel);
                case CloudApiDeviceConnectionType.DirectMethod:
                default:
                    var result = HandleSendDirectMethodMessage(base64EncodedData, channel, timeout);
                    // True whenever the service returned a response object, even one whose
                    // IsSuccessful is false; false only after a caught failure or a null response.
                    return result.QueryMsgResponse != null;
            }
        }

        public async Task<bool> SendAsync(byte[] data)
        {
            logger.LogDebug(
                $"{nameof(CloudApiDeviceConnection)}.{nameof(SendAsync)}: handling {(data == null ? "null" : data.Length)} bytes");

            var base64EncodedData = Convert.ToBase64String(data);

            switch (type)
            {
                case CloudApiDeviceConnectionType.Cloud2DeviceMessage:
                    // ConfigureAwait(true) resumes on the caller's context, so the data event
                    // raised inside the handler fires there.
                    return await HandleSendCloud2DeviceMessageAsync(base64EncodedData, channel).ConfigureAwait(true);
                case CloudApiDeviceConnectionType.DirectMethod:
                default:
                    var result = await HandleSendDirectMethodMessageAsync(base64EncodedData, channel, timeout).ConfigureAwait(true);
                    return result.QueryMsgResponse != null;
            }
        }

        bool HandleSendCloud2DeviceMessage(string payload, IoTMessageType channel)
        {
            try
            {
                // The async client call runs on a thread-pool thread and is blocked on with Wait.
                // Any failure arrives wrapped in an AggregateException, which the catch below
                // still handles.
                Task.Run(() => directMessagingToDeviceServiceClient.SendMessageToDeviceAsync(deviceId, new SendMessageToDeviceDTO((int)channel, payload))).Wait();

                // True means only that the call completed without throwing; this path waits for no
                // device reply.
                return true;
            }
            catch (Exception)
            {
                logger.LogError($"{nameof(CloudApiDeviceConnection)}.{nameof(HandleSendCloud2DeviceMessage)} failed to send message to channel [{channel}]");
                return false;
            }
        }

        async Task<bool> HandleSendCloud2DeviceMessageAsync(string payload, IoTMessageType channel)
        {
            try
            {
                await directMessagingToDeviceServiceClient.SendMessageToDeviceAsync(deviceId, new SendMessageToDeviceDTO((int)channel, payload)).ConfigureAwait(true);
                return true;
            }
            catch (Exception)
            {
                logger.LogError($"{nameof(CloudApiDeviceConnection)}.{nameof(HandleSendCloud2DeviceMessageAsync)} failed to send message to channel [{channel}]");
                return false;
            }
        }

        SendDirectMessageToDeviceResultDTO HandleSendDirectMethodMessage(string payload, IoTMessageType channel, int timeout)
        {
            string base64EncodedPayload;
            try
            {
                // Second layer of encoding: the base64 text from Send is turned into UTF-8 bytes
                // and base64-encoded again, so bytes 01 02 become "AQI=" and then "QVFJPQ==".
                base64EncodedPayload = Convert.ToBase64String(Encoding.UTF8.GetBytes(payload));

                // Result blocks on the thread-pool task in the same way as Wait in
                // HandleSendCloud2DeviceMessage.
                var dto = Task.Run(() => directMessagingToDeviceServiceClient.SendDirectMessageToDeviceAsync(
                    deviceId,
                    new SendDirectMessageToDeviceDTO(
                        "queryMsg",
                        (int)channel,
                        base64EncodedPayload,
                        timeout)
                    )).Result;

                // The reply is unwrapped in reverse order: base64-decode msgResult, drop its last
                // byte, read the rest as UTF-8 text, then base64-decode that text into the payload
                // passed to subscribers.
                if (dto.QueryMsgResponse is not null && dto.QueryMsgResponse.IsSuccessful)
                {    // Needed for deviceCommunicationService to read response
                    var yesEventHukata = Convert.FromBase64String(dto.QueryMsgResponse.Result.msgResult);
                    var payloadString = Encoding.UTF8.GetString(TrimEnd(yesEventHukata));
                    // An exception thrown by a handler is caught below and turns the whole send
                    // into a failure result.
                    DataReceivedHandler?.Invoke(this, new DataReceivedEventArgs { Payload = Convert.FromBase64String(payloadString) });
                }

                return dto;
            }
            catch (Exception)
            {
                logger.LogError($"{nameof(CloudApiDeviceConnection)}.{nameof(HandleSendDirectMethodMessage)} failed to send message to channel [{channel}]");
                // A null QueryMsgResponse is what Send and SendAsync read as failure.
                return new SendDirectMessageToDeviceResultDTO { QueryMsgResponse = null };
            }
        }

        async Task<SendDirectMessageToDeviceResultDTO> HandleSendDirectMethodMessageAsync(string payload, IoTMessageType channel, int timeout)
        {
            try
            {
                var base64EncodedPayload = Convert.ToBase64String(Encoding.UTF8.GetBytes(payload));

                var dto = await directMessagingToDeviceServiceClient.SendDirectMessageToDeviceAsync(
                    deviceId,
                    new SendDirectMessageToDeviceDTO(
                        "queryMsg",
                        (int)channel,
                        base64EncodedPayload,
                        timeout)
                    ).ConfigureAwait(true);

                // Same unwrapping as in HandleSendDirectMethodMessage, done after awaiting instead
                // of blocking.
                if (dto.QueryMsgResponse is not null && dto.QueryMsgResponse.IsSuccessful)
                {    // Needed for deviceCommunicationService to read response
                    var yesEventHukata = Convert.FromBase64String(dto.QueryMsgResponse.Result.msgResult);
                    var payloadString = Encoding.UTF8.GetString(TrimEnd(yesEventHukata));
                    DataReceivedHandler?.Invoke(this, new DataReceivedEventArgs { Payload = Convert.FromBase64String(payloadString) });
                }

                return dto;
            }
            catch (Exception)
            {
                logger.LogError($"{nameof(CloudApiDeviceConnection)}.{nameof(HandleSendDirectMethodMessageAsync)} failed to send message to channel [{channel}]");
                return new SendDirectMessageToDeviceResultDTO { QueryMsgResponse = null };
            }
        }

        byte[] TrimEnd(byte[] data)
        {
            // Always drops exactly one trailing byte, whatever its value. An empty array yields an
            // empty array, because Take with a negative count returns nothing.
            return data.Take(data.Length - 1).ToArray();
        }

        public Task ConnectAsync()
        {
            // Nothing to open; each send is an independent service call.
            return Task.CompletedTask;
        }

        #region IDisposable Support
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            // Guards against repeat calls, so disposing twice does nothing more.
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Clearing the event releases subscribers. Later sends still go out, but no
                    // reply is raised.
                    DataReceivedHandler = null;
                }

                disposedValue = true;
            }
        }

        ~CloudApiDeviceConnection()
        {
            // When called from the finalizer, only the flag is set and the event is left
            // untouched.
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // Dispose(true) has already done the cleanup, so the finalizer is not needed.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
