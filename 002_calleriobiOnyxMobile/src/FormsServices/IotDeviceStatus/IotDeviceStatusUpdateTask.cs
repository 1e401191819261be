using callerio.biOnyx.Device.DeviceCommunication;
using callerio.biOnyx.Shared.Extensions;
using System;
using System.Threading;
using callerio.biOnyx.Shared.Models.DTO.Device;

namespace callerio.biOnyx.Mobile.FormsServices.IotDeviceStatus
{
    //This class stores the contents of a device-battery state update task
    //so it can be canceled and re-scheduled when needed
    public class IotDeviceStatusUpdateTask : IDisposable
    {
        //Contains the device to query
        public DeviceOverviewDTO Device { get; private set; }

        //states whether this task is already present in the task queue
        public bool IsEnqueued { get; set; } = false;

        //Cancellation token source that needs to be renewed after each scheduled query
        CancellationTokenSource cancellationTokenSource;

        //A value that is set after the task executes
        public DateTime? LastUpdated { get; set; } = null;

        bool disposedValue;

        public IotDeviceStatusUpdateTask(DeviceOverviewDTO device)
        {
            Device = device;
        }

        /// <summary>
        /// Renews the cancellation token and returns a new token that expires after 15 seconds.
        /// </summary>
        public CancellationToken GetNewCancellationToken()
        {
            // Each call replaces the stored source, so Cancel reaches only the newest token;
            // tokens handed out earlier still expire on their own 15-second timer.
            cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(15));
            return cancellationTokenSource.Token;
        }

        /// <summary>
        /// Cancels the current update process.
        /// </summary>
        public void Cancel()
        {
            // Does nothing until GetNewCancellationToken has been called.
            cancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Returns true if <see cref="LastUpdated"/> is less than threshold time (in the past) and is not null, otherwise false
        /// </summary>
        public bool IsWithinUpdateThreshold(TimeSpan threshold)
        {
            if (LastUpdated.HasValue)
            {
                // LastUpdated must be set in UTC to match this comparison. Example: LastUpdated
                // 10:00:00, threshold 5 minutes, true until 10:05:00 inclusive.
                return (LastUpdated.Value.Add(threshold) >= DateTime.UtcNow);
            }

            // A task that has never run always counts as outside the threshold.
            return false;
        }

        #region IDisposable Support

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    try
                    {
                        cancellationTokenSource?.Dispose();
                        cancellationTokenSource = null;
                    }
                    catch
                    {
                        // The reference is dropped even if Dispose throws, and the task is still
                        // marked disposed.
                        cancellationTokenSource = null;
                    }
                }

                disposedValue = true;
            }
        }

        //Don't change this code. See dispose code above
        ~IotDeviceStatusUpdateTask()
        {
            // Passes false so the finalizer leaves the managed token source alone.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

    }
}
