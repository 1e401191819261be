using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetAccessPropertyEnrollmentState;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Shared.Models.DTO.Enrollment;
using callerio.biOnyx.Shared.Models.IoT.Messages.Enrollment;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Services.Enrollment.Monitoring
{
    /// <summary>
    /// Local-mode monitor: there is no hub, so it asks the reader for the enrolment state of the
    /// session over JSON-RPC at a fixed interval and raises the events from what it reads. A new
    /// state is reported as a notification; Done asks for confirmation once; Success completes the
    /// enrolment and ends the polling; a failed query ends it with a device failure.
    /// </summary>
    public sealed class FingerEnrollmentMonitorLocalMode : IFingerEnrollmentMonitor, IAsyncDisposable
    {
        private readonly Guid accessPropertyId;
        private readonly int sessionId;
        private readonly IDeviceConnection deviceConnection;
        private readonly string accessToken;
        private readonly TimeSpan pollInterval;

        private CancellationTokenSource pollCancellation;
        private Task pollTask;
        private bool isDisposed;

        public FingerEnrollmentMonitorLocalMode(Guid accessPropertyId, int sessionId, IDeviceConnection deviceConnection, string accessToken, TimeSpan pollInterval)
        {
            this.accessPropertyId = accessPropertyId;
            this.sessionId = sessionId;
            this.deviceConnection = deviceConnection ?? throw new ArgumentNullException(nameof(deviceConnection));
            this.accessToken = accessToken;
            this.pollInterval = pollInterval;
        }

        public event EventHandler<AsyncEventArgs<EnrollmentNotificationDTO>> EnrollmentNotification;
        public event EventHandler<AsyncEventArgs<EnrollmentNotificationDTO>> ConfirmEnrollment;
        public event EventHandler<AsyncEventArgs<EnrollmentResponseDTO>> EnrollmentCompleted;
        public event EventHandler<AsyncEventArgs<EnrollmentFailedDTO>> EnrollmentFailed;

        /// <inheritdoc />
        public Task EnableAsync()
        {
            if (isDisposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            // Only one polling loop may run; call DisableAsync before enabling again.
            if (pollTask != null)
            {
                throw new InvalidOperationException();
            }

            pollCancellation = new CancellationTokenSource();
            pollTask = PollAsync(pollCancellation.Token);
            return Task.CompletedTask;
        }

        public async Task DisableAsync()
        {
            if (pollTask == null)
            {
                return;
            }

            pollCancellation.Cancel();
            try
            {
                await pollTask.ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // stopped
            }
            pollCancellation.Dispose();
            pollCancellation = null;
            pollTask = null;
        }

        public async ValueTask DisposeAsync()
        {
            await DisableAsync().ConfigureAwait(false);

            isDisposed = true;
        }

        private async Task PollAsync(CancellationToken token)
        {
            NotificationSnapshot last = null;
            bool confirmationRequested = false;

            while (!token.IsCancellationRequested)
            {
                GetAccessPropertyEnrollmentStateResponseDto state;
                try
                {
                    state = await deviceConnection.JsonRpcClient.GetAccessPropertyEnrollmentStateAsync(accessPropertyId, sessionId, accessToken, token).ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (token.IsCancellationRequested)
                {
                    return;
                }
                catch (Exception)
                {
                    await RaiseAsync(EnrollmentFailed, new EnrollmentFailedDTO(EnrollmentFailureReason.DeviceFailure)).ConfigureAwait(false);
                    return;
                }

                if (state != null)
                {
                    var notification = ToNotification(state);
                    var snapshot = new NotificationSnapshot(notification);
                    // Only a change is reported; the reader answers the same state until the
                    // finger moves.
                    if (!snapshot.Equals(last))
                    {
                        last = snapshot;
                        await RaiseAsync(EnrollmentNotification, notification).ConfigureAwait(false);
                    }

                    if (notification.State == NotifyEnrollmentState.Done && !confirmationRequested)
                    {
                        confirmationRequested = true;
                        await RaiseAsync(ConfirmEnrollment, notification).ConfigureAwait(false);
                    }

                    if (notification.State == NotifyEnrollmentState.Success)
                    {
                        // Raised after the loop has ended: the completion handler disables this
                        // monitor, which awaits the loop.
                        _ = Task.Run(() => RaiseAsync(EnrollmentCompleted, new EnrollmentResponseDTO(accessPropertyId, true)));
                        return;
                    }
                }

                await Task.Delay(pollInterval, token).ConfigureAwait(false);
            }
        }

        private EnrollmentNotificationDTO ToNotification(GetAccessPropertyEnrollmentStateResponseDto state)
        {
            return new EnrollmentNotificationDTO
            {
                AccessPropertyId = state.AccessPropertyId == Guid.Empty ? accessPropertyId : state.AccessPropertyId,
                State = state.EnrollmentState,
                TryCount = state.TryCount,
                TemplateCount = state.TemplateCount,
                ExtractionResult = state.ExtractionResult,
                AcceptanceResult = state.AcceptanceResult,
                ConstructionResult = state.ConstructionResult,
                SessionId = state.SessionId ?? sessionId,
                Area = state.Area,
            };
        }

        /// <summary>
        /// Awaits the Task a handler sets on the args, so a handler's work (for example the
        /// confirmation sent to the reader) ends before the next query.
        /// </summary>
        private async Task RaiseAsync<T>(EventHandler<AsyncEventArgs<T>> handler, T data)
        {
            var args = new AsyncEventArgs<T>(data);
            handler?.Invoke(this, args);
            try
            {
                await args.Task.ConfigureAwait(false);
            }
            catch (Exception)
            {
                // a failing handler must not stop the monitoring
            }
        }

        private sealed class NotificationSnapshot : IEquatable<NotificationSnapshot>
        {
            private readonly (NotifyEnrollmentState, int, int, ExtractionResult, AcceptanceResult, ConstructionResult, int?) values;

            public NotificationSnapshot(EnrollmentNotificationDTO dto)
            {
                values = (dto.State, dto.TryCount, dto.TemplateCount, dto.ExtractionResult, dto.AcceptanceResult, dto.ConstructionResult, dto.Area);
            }

            public bool Equals(NotificationSnapshot other) => other != null && values.Equals(other.values);

            public override bool Equals(object obj) => Equals(obj as NotificationSnapshot);

            public override int GetHashCode() => values.GetHashCode();
        }
    }
}
