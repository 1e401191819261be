/*
 * Listens for enrollment messages over a hub connection obtained from the notification service
 * client and turns each notification, completion or failure message into the matching event.
 * EnableAsync creates the connection from the connection info given to the constructor, registers
 * the three callbacks and starts it. DisableAsync unregisters them and disposes the connection,
 * after which EnableAsync may run again. DisposeAsync disables first and then marks the instance,
 * so later EnableAsync calls throw. ConfirmEnrollment is declared but not raised here.
 */
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Notification;
using callerio.biOnyx.Shared;
using callerio.biOnyx.Shared.Models.DTO.Enrollment;
using System;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Services.Enrollment.Monitoring
{
    public sealed class FingerEnrollmentMonitorBionyxMode : IFingerEnrollmentMonitor, IAsyncDisposable
    {
        private readonly IServiceClientProvider<INotificationServiceClient> notificationServiceClientProvider;
        private readonly NotificationConnectionInfoDTO notificationConnectionInfoDto;

        /// <summary>
        /// Read from the provider on each use, so EnableAsync uses whichever client the provider
        /// holds at that moment.
        /// </summary>
        private INotificationServiceClient NotificationServiceClient => notificationServiceClientProvider.ServiceClient;

        /// <summary>
        /// A non-null connection means the monitor is enabled.
        /// </summary>
        private IHubConnectionWrapper connection;
        private bool isDisposed;

        public FingerEnrollmentMonitorBionyxMode(IServiceClientProvider<INotificationServiceClient> notificationServiceClientProvider, NotificationConnectionInfoDTO notificationConnectionInfoDto)
        {
            this.notificationServiceClientProvider = notificationServiceClientProvider ?? throw new ArgumentNullException(nameof(notificationServiceClientProvider));
            this.notificationConnectionInfoDto = notificationConnectionInfoDto ?? throw new ArgumentNullException(nameof(notificationConnectionInfoDto));
        }

        public async ValueTask DisposeAsync()
        {
            // Safe to repeat, since DisableAsync does nothing once the connection is gone.
            await DisableAsync().ConfigureAwait(false);

            isDisposed = true;
        }

        /// <inheritdoc />
        public async Task EnableAsync()
        {
            if (isDisposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            // A second EnableAsync without DisableAsync throws rather than opening another
            // connection.
            if (connection != null)
            {
                throw new InvalidOperationException();
            }

            connection = NotificationServiceClient.CreateHubConnection(notificationConnectionInfoDto);
            // Callbacks are registered before StartAsync so they are in place once the connection
            // runs.
            connection.RegisterCallback<EnrollmentNotificationDTO>(SharedConstants.SignalRMethodNames.EnrollmentNotification, OnEnrollmentNotification);
            connection.RegisterCallback<EnrollmentResponseDTO>(SharedConstants.SignalRMethodNames.EnrollmentCompleted, OnEnrollmentCompleted);
            connection.RegisterCallback<EnrollmentFailedDTO>(SharedConstants.SignalRMethodNames.EnrollmentFailed, OnEnrollmentFailed);

            await connection.StartAsync().ConfigureAwait(true);
        }

        public async Task DisableAsync()
        {
            if (connection != null)
            {
                // Callbacks are removed by method name before the connection is disposed.
                connection.UnRegisterCallback(SharedConstants.SignalRMethodNames.EnrollmentNotification);
                connection.UnRegisterCallback(SharedConstants.SignalRMethodNames.EnrollmentCompleted);
                connection.UnRegisterCallback(SharedConstants.SignalRMethodNames.EnrollmentFailed);

                await connection.DisposeAsync().ConfigureAwait(true);
                // Clearing the field lets EnableAsync create a new connection later.
                connection = null;
            }
        }

        public event EventHandler<AsyncEventArgs<EnrollmentNotificationDTO>> ConfirmEnrollment;
        public event EventHandler<AsyncEventArgs<EnrollmentNotificationDTO>> EnrollmentNotification;

        private void OnEnrollmentNotification(EnrollmentNotificationDTO enrollmentNotificationDTO)
        {
            // Each message gets fresh event args whose Task is not awaited, so work a subscriber
            // places there is not waited for here.
            EnrollmentNotification?.Invoke(this, new AsyncEventArgs<EnrollmentNotificationDTO>(enrollmentNotificationDTO));
        }

        public event EventHandler<AsyncEventArgs<EnrollmentResponseDTO>> EnrollmentCompleted;
        private void OnEnrollmentCompleted(EnrollmentResponseDTO enrollmentResponseDTO)
        {
            EnrollmentCompleted?.Invoke(this, new AsyncEventArgs<EnrollmentResponseDTO>(enrollmentResponseDTO));
        }

        public event EventHandler<AsyncEventArgs<EnrollmentFailedDTO>> EnrollmentFailed;

        private void OnEnrollmentFailed(EnrollmentFailedDTO enrollmentFailedDTO)
        {
            EnrollmentFailed?.Invoke(this, new AsyncEventArgs<EnrollmentFailedDTO>(enrollmentFailedDTO));
        }
    }
}
