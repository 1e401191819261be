using System;

namespace callerio.biOnyx.Shared.Models.DTO.Enrollment
{
    /// <summary>
    /// The enrollment the cloud started: its access property and where to follow its progress.
    /// </summary>
    public class InitEnrollmentResponseDTO
    {
        public InitEnrollmentResponseDTO()
        {
        }

        public InitEnrollmentResponseDTO(Guid accessPropertyId, NotificationConnectionInfoDTO notificationConnectionInfo)
        {
            AccessPropertyId = accessPropertyId;
            NotificationConnectionInfo = notificationConnectionInfo;
        }

        public Guid AccessPropertyId { get; set; }
        public NotificationConnectionInfoDTO NotificationConnectionInfo { get; set; }
    }
}
