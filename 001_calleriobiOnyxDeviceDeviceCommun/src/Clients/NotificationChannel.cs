namespace callerio.biOnyx.Device.DeviceCommunication.Clients
{
    using System;
    using System.Text;
    using Microsoft.Extensions.Logging;
    using Newtonsoft.Json;

    /// <summary>
    /// Creates an observer for received notifications.
    /// </summary>
    /// <typeparam name="T">The notification type.</typeparam>
    public sealed class NotificationChannel<T> : IDisposable {
        private readonly ICommunication communication;
        private readonly ILogger       logger;
        private bool                   isDisposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationChannel{T}"/> class.
        /// </summary>
        /// <param name="communication">The communication.</param>
        /// <param name="logger">The logger to be used by this notification channel.</param>
        public NotificationChannel(
            ICommunication  communication,
            ILogger<NotificationChannel<T>> logger = null) {
            this.communication = communication;
            this.logger        = logger;

            // The channel subscribes on construction, so every payload on this communication
            // reaches OnDataReceived until Dispose unsubscribes it.
            communication.DataReceivedHandler += this.OnDataReceived;
        }

        /// <summary>
        /// Triggered when a notification is received.
        /// </summary>
        public event EventHandler<NotificationEventArgs<T>> NotificationReceived;

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public void Dispose() {
            // Dispose may be called more than once; later calls do nothing.
            if (this.isDisposed) {
                return;
            }

            this.communication.DataReceivedHandler -= this.OnDataReceived;
            this.isDisposed                           = true;
        }

        /// <summary>
        /// Runs on whatever thread raises DataReceivedHandler. Malformed or null payloads are
        /// logged and dropped rather than thrown back into the communication layer.
        /// </summary>
        private void OnDataReceived(object sender, DataReceivedEventArgs e) {
            T notification;
            try {
                byte[] payload = e.Payload;
                string json = Encoding.UTF8.GetString(payload);
                notification = JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception ex) {
                this.logger?.LogError(ex, "Failed to parse notification; ignoring message.");
                return;
            }

            // JSON text "null" deserializes without error to a null reference, so it is rejected
            // here instead of being forwarded.
            if (notification == null) {
                this.logger?.LogError("Notification is null (and will be ignored).");
                return;
            }

            this.logger?.LogInformation("Notification received.");
            // Exceptions from subscribers are logged and swallowed so one faulty handler cannot
            // break message reception.
            try {
                this.NotificationReceived?.Invoke(this, new NotificationEventArgs<T>(notification));
            }
            catch (Exception ex) {
                this.logger?.LogError(ex, "Notification handler raised an exception (which will be ignored).");
            }
        }
    }

    /// <summary>
    /// Event arguments for received notifications.
    /// </summary>
    /// <typeparam name="T">The notification type.</typeparam>
    public sealed class NotificationEventArgs<T> : EventArgs {
        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationEventArgs{T}"/> class.
        /// </summary>
        /// <param name="notification">The notification.</param>
        public NotificationEventArgs(T notification) {
            this.Notification = notification;
        }

        /// <summary>
        /// Gets the notification.
        /// </summary>
        public T Notification { get; }
    }
}
