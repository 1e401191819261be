/*
 * Sends JSON-RPC commands and notifications over an ICommunication link and pairs each reply with
 * its request by integer id. For a command, the request is serialized with Newtonsoft.Json and a
 * TaskCompletionSource is stored in _commandTasks under the command id. The bytes are then sent,
 * and the sender waits on that source. The connection's DataReceivedHandler event calls
 * OnMessageReceived, which completes the matching source with the reply JSON, and the waiting
 * sender then deserializes it. Notifications are sent without waiting for any reply. A static
 * semaphore can serialize commands, and cancellation or timeout removes the pending entry and
 * cancels the waiter.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.BaseCommandData;
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;
using callerio.biOnyx.Shared.Models.IoT.Messages;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace callerio.biOnyx.Device.DeviceCommunication.Clients
{
    public class JsonRpcChannelClientBase : IChannelClient, IDisposable
    {
        public const string CommandDateFormat = "yyyy-MM-ddTHH:mm:ssZ";
        /// <summary>
        /// Static, so it is shared by every instance in the process; only instances built with
        /// useSemaphore wait on it, and among those only one command or multi-command is in flight
        /// at a time.
        /// </summary>
        private static readonly SemaphoreSlim SyncSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Pending replies keyed by command id; a second command with the same id overwrites the
        /// earlier entry, so replies can no longer reach the earlier waiter.
        /// </summary>
        private readonly ConcurrentDictionary<int, TaskCompletionSource<string>> _commandTasks;
        private readonly ILogger<JsonRpcChannelClientBase> channelLogger;
        private readonly bool useSemaphore;
        private bool disposedValue;

        public JsonRpcChannelClientBase(ILoggerFactory loggerFactory, ICommunication communication, bool useSemaphore)
        {
            channelLogger = loggerFactory.CreateLogger<JsonRpcChannelClientBase>();

            _commandTasks = new ConcurrentDictionary<int, TaskCompletionSource<string>>();
            LogicConnection = communication;
            // Replies from the connection reach this instance only through this subscription,
            // which Dispose removes.
            LogicConnection.DataReceivedHandler += OnMessageReceived;
            this.useSemaphore = useSemaphore;
        }

        public ICommunication LogicConnection { get; private set; }

        protected async Task<bool> RunNotificationAsync<TNotificationDto>(TNotificationDto notificationDto, int timeout, CancellationToken cancellationToken) where TNotificationDto : BaseNotificationDto
        {
            // Timeout is in milliseconds; its token is used only when the caller passes default,
            // so with a caller token the timeout has no effect. Example: timeout 5000 with
            // CancellationToken.None cancels after five seconds.
            using var cancellationTokenSource = new CancellationTokenSource(timeout);
            if (cancellationToken == default)
            {
                cancellationToken = cancellationTokenSource.Token;
            }

            // The token only stops the task from starting; once SendNotificationMessage runs, the
            // synchronous Send is not interrupted.
            var task = Task.Run(() => { return SendNotificationMessage(notificationDto); }, cancellationToken);
            try
            {
                return await task.ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // TaskCanceledException derives from OperationCanceledException, so cancellation
                // before the task starts ends here and returns false instead of throwing.
                channelLogger.LogWarning("RunNotificationAsync - Canceled sending notification via JsonRpcClient - NotificationMethod[" + notificationDto.Method + "]");
                return false;
            }
            catch (Exception exception)
            {
                channelLogger.LogError(exception, "RunNotificationAsync - Error sending notification via JsonRpcClient - NotificationMethod[" + notificationDto.Method + "]");
                return false;
            }
        }

        private bool SendNotificationMessage<TNotificationDto>(TNotificationDto notificationDto) where TNotificationDto : BaseNotificationDto
        {
            // No entry is added to _commandTasks because a notification expects no reply.
            var request = JsonConvert.SerializeObject(notificationDto, Formatting.None);
            OnTx(request);
            var result = LogicConnection.Send(Encoding.UTF8.GetBytes(request));
            // Logs a fixed marker whatever Send returned, not received data.
            OnRx("<OK>");

            return result;
        }

        protected async Task<TResultDto> RunCommandAsync<TCommandDto, TResultDto>(TCommandDto commandDto, int timeout, CancellationToken cancellationToken) where TCommandDto : BaseCommandDto
        {
            using var cancellationTokenSource = new CancellationTokenSource(timeout);
            if (cancellationToken == default)
            {
                cancellationToken = cancellationTokenSource.Token;
            }

            // Task.Run with a task-returning delegate unwraps to Task<TResultDto>, so the await
            // yields the deserialized reply; cancellation exceptions propagate to the caller.
            return await Task.Run(() => { return SendCommandMessageAsync<TResultDto, TCommandDto>(commandDto, cancellationToken); }, cancellationToken).ConfigureAwait(false);
        }

        protected async Task<TResponse> RunCommandAsync<TResponse>(BaseCommandDto command, int timeout, CancellationToken cancellationToken)
        {
            // Logs only whether an authentication token is present, never its value.
            channelLogger.LogDebug($"RPC Client: calling {command.Method} ({command.Id}){(string.IsNullOrWhiteSpace(command.AuthToken) ? string.Empty : " with authentication token")}");

            using var cancellationTokenSource = new CancellationTokenSource(timeout);
            if (cancellationToken == default)
            {
                cancellationToken = cancellationTokenSource.Token;
            }

            var rpcResult = await RunCommandAsync<BaseCommandDto, ResultDto<TResponse>>(command, timeout, cancellationToken).ConfigureAwait(false);
            // Example: method "reboot" with id 7 and a failed reply throws JsonRPCException with
            // "Json RPC Command reboot (7) returned an error: " followed by the error.
            if (!rpcResult.IsSuccess)
            {
                var error = $"Json RPC Command {command.Method} ({command.Id}) returned an error: {rpcResult.Error}";
                channelLogger.LogError(error);
                throw new JsonRPCException(error);
            }

            channelLogger.LogDebug($"RPC Client: Success: called {command.Method} ({command.Id})");

            return rpcResult.Result;
        }

        protected Task RunCommandAsync(BaseCommandDto command, int timeout, CancellationToken token)
        {
            // Uses object as the response type, so the result is discarded while an error reply
            // still throws.
            return RunCommandAsync<object>(command, timeout, token);
        }

        private async Task<TResultDto> SendCommandMessageAsync<TResultDto, TCommandDto>(TCommandDto command, CancellationToken cancellationToken) where TCommandDto : BaseCommandDto
        {
            if (useSemaphore)
            {
                // If the token fires while waiting, WaitAsync throws before the try block, so the
                // finally never releases a semaphore that was not acquired.
                await SyncSemaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            }

            try
            {
                var request = JsonConvert.SerializeObject(command, Formatting.None);
                OnTx(request);
                var tcs = new TaskCompletionSource<string>();
                // Registered before sending so a reply that arrives right after SendAsync still
                // finds its entry.
                _commandTasks[command.Id] = tcs;

                // If the token is already canceled, Register runs the callback at once and the
                // await below throws. Disposing the registration at scope end keeps a later
                // timeout from touching a finished request.
                using var registration = cancellationToken.Register(() =>
                {
                    _commandTasks.TryRemove(command.Id, out _);
                    tcs.TrySetCanceled();
                });

                await Task.Run(async () =>
                {
                    await LogicConnection.ConnectAsync().ConfigureAwait(false);
                    var result = await LogicConnection.SendAsync(Encoding.UTF8.GetBytes(request)).ConfigureAwait(false);

                    // A failed send is only logged; the waiter still blocks until a reply or
                    // cancellation ends it.
                    if (!result)
                    {
                        channelLogger.LogError($"SendCommandMessage: Command-ID:{command.Id} -> FAILURE");
                    }
                }, cancellationToken).ConfigureAwait(false);

                // Completed on a pool thread by ProcessMessage or ProcessArray with the reply
                // text; cancellation makes this await throw TaskCanceledException.
                var response = await tcs.Task.ConfigureAwait(false);
                OnRx(response);
                return JsonConvert.DeserializeObject<TResultDto>(response);
            }
            finally
            {
                if (useSemaphore)
                {
                    SyncSemaphore.Release();
                }
            }
        }

        protected async Task<string> RunMultiCommandAsync<TCommandDto>(TCommandDto[] commandDto, int timeout, CancellationToken cancellationToken) where TCommandDto : BaseCommandDto
        {
            using var cancellationTokenSource = new CancellationTokenSource(timeout);
            if (cancellationToken == default)
            {
                cancellationToken = cancellationTokenSource.Token;
            }

            return await Task.Run(() => { return SendMutipleCommandMessageAsync(commandDto, cancellationToken); }, cancellationToken).ConfigureAwait(false);
        }

        private async Task<string> SendMutipleCommandMessageAsync<TCommandDto>(TCommandDto[] command, CancellationToken cancellationToken) where TCommandDto : BaseCommandDto
        {
            if (useSemaphore)
            {
                await SyncSemaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            }

            try
            {
                var request = JsonConvert.SerializeObject(command, Formatting.None);
                OnTx(request);

                var tcs = new TaskCompletionSource<string>();
                //only register the first command so we can altert hierachy if communication fails...
                _commandTasks[command[0].Id] = tcs;

                using var registration = cancellationToken.Register(() =>
                {
                    _commandTasks.TryRemove(command[0].Id, out _);
                    tcs.TrySetCanceled();
                });

                await Task.Run(async () =>
                {
                    await LogicConnection.ConnectAsync().ConfigureAwait(false);
                    var result = await LogicConnection.SendAsync(Encoding.UTF8.GetBytes(request)).ConfigureAwait(false);

                    if (!result)
                    {
                        channelLogger.LogError($"SendCommandMessage: Command-ID:{command[0].Id} -> FAILURE");
                    }
                }, cancellationToken).ConfigureAwait(false);

                var response = await tcs.Task.ConfigureAwait(false);
                OnRx(response);
                // Returns the raw reply text, which for an array reply holds every element.
                return response;
            }
            finally
            {
                if (useSemaphore)
                {
                    SyncSemaphore.Release();
                }
            }
        }

        private void OnMessageReceived(object sender, DataReceivedEventArgs e)
        {
            // Trailing NUL characters are stripped because the JSON parser rejects them; any other
            // invalid payload makes Parse throw a JsonException inside the event handler.
            var responseStr = Encoding.UTF8.GetString(e.Payload).TrimEnd('\0');
            var obj = JsonDocument.Parse(responseStr);
            // Kind is checked with System.Text.Json, then the text is parsed again with
            // Newtonsoft; roots that are neither objects nor arrays are ignored.
            if (obj.RootElement.ValueKind == JsonValueKind.Object)
            {
                var message = JObject.Parse(responseStr);
                ProcessMessage(message);
            }

            if (obj.RootElement.ValueKind == JsonValueKind.Array)
            {
                var array = JArray.Parse(responseStr);
                ProcessArray(array, responseStr);
            }
        }

        private void ProcessMessage(JObject message)
        {
            //we parse the data async so that we can work on the communications data received inside the process...
            Task.Run(() =>
            {
                var id = message.Value<int>("id");

                // Removing before completing means each source is completed at most once, and a
                // late reply after cancellation finds no entry and is only logged.
                if (_commandTasks.Remove(id, out var tcs))
                {
                    // TrySetResult tolerates a source already canceled by its token; ToString
                    // reformats the JSON as indented text rather than passing on the received
                    // bytes.
                    tcs.TrySetResult(message.ToString());
                }
                else
                {
                    channelLogger.LogInformation("No command for this id found or no id available!");
                }
            });
        }

        private void ProcessArray(JArray array, string responseStr)
        {
            //we parse the data async so that we can work on the communications data received inside the process...
            Task.Run(() =>
            {
                // Example: reply [{"id":3},{"id":4}] with id 3 pending completes that source with
                // the whole array text and returns, so id 4 is never looked up.
                for (var i = 0; i < array.Count; i++)
                {
                    var id = array[i].Value<int>("id");

                    if (_commandTasks.Remove(id, out var tcs))
                    {
                        tcs.TrySetResult(responseStr);
                        return;
                    }
                }

                channelLogger.LogInformation("No command for this id found or no id available!");
            });
        }

        protected ErrorResponse ToErrorResponse(ErrorResult errorResult)
        {
            // A null error result maps to null, so callers can pass a missing error straight
            // through.
            if (errorResult == null)
            {
                return null;
            }

            channelLogger.LogError("Got RPC Error: Code: {0} Message {1}", errorResult.ErrorCode, errorResult.ErrorMessage);
            return new ErrorResponse
            {
                Code = errorResult.ErrorCode.ToString(),
                Message = errorResult.ErrorMessage
            };
        }

        private void OnTx(string? text, [CallerMemberName] string? methodName = null)
        {
            // CallerMemberName fills in the caller, e.g. "[SendCommandMessageAsync] TX: {...}".
            channelLogger.LogDebug($"[{methodName}] TX: {text ?? "<null>"}");
        }

        private void OnRx(string? text, [CallerMemberName] string? methodName = null)
        {
            channelLogger.LogDebug($"[{methodName}] RX: {text ?? "<null>"}");
        }
        #region IDisposable

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated calls harmless; from the finalizer (disposing false) only
            // the flag is set and the connection is not touched.
            if (!disposedValue)
            {
                try
                {
                    if (disposing)
                    {
                        LogicConnection.DataReceivedHandler -= OnMessageReceived;
                        LogicConnection.Dispose();
                        // Pending sources are dropped without being completed, so their waiters
                        // end only through their own tokens.
                        _commandTasks.Clear();
                    }
                }
                catch (Exception e)
                {
                    channelLogger.LogError(e, "Cannot Dispose RPC Client");
                }

                disposedValue = true;
            }
        }

        ~JsonRpcChannelClientBase()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // The finalizer is no longer needed after explicit disposal.
            GC.SuppressFinalize(this);
        }
        #endregion
    }

    /// <summary>
    /// Thrown by RunCommandAsync&lt;TResponse&gt; when a reply reports failure; the protected
    /// constructor supports the Serializable attribute.
    /// </summary>
    [Serializable]
    public class JsonRPCException : Exception
    {
        public JsonRPCException() { }
        public JsonRPCException(string message) : base(message) { }
        public JsonRPCException(string message, Exception inner) : base(message, inner) { }
        protected JsonRPCException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
