using FluentValidation;
using callerio.biOnyx.Shared.Helpers;

namespace callerio.biOnyx.Shared.Models.DTO.Support
{
    /// <summary>
    /// Message for ongoing transaction
    /// </summary>
    public class SupportDataRecodeNotificationRequestDto
    {
        /// <summary>
        /// Original cmt request.
        /// </summary>
        public SupportDataRecodeCmtNotificationRequestDto Request { get; set; }

        /// <summary>
        /// Support pub key to encrypt data.
        /// </summary>
        public SupportKeyDto SupKey { get; set; }
    }
}
