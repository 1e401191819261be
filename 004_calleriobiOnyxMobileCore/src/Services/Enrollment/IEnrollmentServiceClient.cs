using callerio.biOnyx.Mobile.Core.Services.Enrollment.Monitoring;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.Enrollment;
using System;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Services.Enrollment
{
    public interface IEnrollmentServiceClient
    {
        /// <summary>
        /// Raised when a device enrollment finishes; subscribe before StartEnrollmentAsync.
        /// </summary>
        event EventHandler<AsyncEventArgs<EnrollmentResponseDTO>> EnrollmentCompleted;
        /// <summary>
        /// Initiates the enrollment by requesting its parameters and optionally deleting fingers that are no longer wanted
        /// </summary>
        /// <param name="request"><see cref="InitEnrollmentRequestDTO"/> the request data</param>
        /// <returns><see cref="Task"/>with the <see cref="InitEnrollmentResponseDTO"/> response data</returns>
        Task<InitEnrollmentResponseDTO> InitEnrollmentAsync(InitEnrollmentRequestDTO request);

        /// <summary>
        /// Used to start the actual enrollment process on the given device.
        /// Callers should subscribe to the EnrollmentCompleted event before calling this method.
        /// For cloud enrollment, use the monitor created from CreateEnrollmentMonitor instead.
        /// </summary>
        /// <param name="request"><see cref="StartEnrollmentRequestDTO"/> The request data</param>
        Task StartEnrollmentAsync(StartEnrollmentRequestDTO request);

        /// <summary>
        /// Cancel the currently ongoing enrollment
        /// </summary>
        /// <param name="request"><see cref="CancelEnrollmentRequestDTO"/>The request data </param>
        /// <returns><see cref="Task"/></returns>
        Task CancelEnrollmentAsync(CancelEnrollmentRequestDTO request);

        /// <summary>
        /// Create a cloud enrollment session and return an enrollment monitor to listen for ongoing enrollment session events.
        /// </summary>
        /// <param name="connectionInfo"><see cref="NotificationConnectionInfoDTO"/>The signalR push notification subscription connection info</param>
        /// <param name="sessionId">The enrollment session id to associate with this monitoring session. <see cref="InitEnrollmentResponseDTO"/></param>
        IFingerEnrollmentMonitor CreateEnrollmentMonitor(NotificationConnectionInfoDTO connectionInfo, int sessionId);
    }
}
