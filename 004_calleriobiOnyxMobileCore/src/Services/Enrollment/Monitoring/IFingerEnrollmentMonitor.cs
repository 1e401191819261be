/*
 * Declares a monitor for finger enrollment that raises notification, confirmation, completion and
 * failure events, each wrapping its DTO in AsyncEventArgs. EnableAsync and DisableAsync switch it,
 * and it is released through IAsyncDisposable.
 */
using callerio.biOnyx.Shared.Models.DTO.Enrollment;
using System;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Services.Enrollment.Monitoring
{
    public interface IFingerEnrollmentMonitor : IAsyncDisposable
    {
        event EventHandler<AsyncEventArgs<EnrollmentNotificationDTO>> EnrollmentNotification;
        event EventHandler<AsyncEventArgs<EnrollmentNotificationDTO>> ConfirmEnrollment;
        event EventHandler<AsyncEventArgs<EnrollmentResponseDTO>> EnrollmentCompleted;
        event EventHandler<AsyncEventArgs<EnrollmentFailedDTO>> EnrollmentFailed;

        Task EnableAsync();
        Task DisableAsync();
    }
}
