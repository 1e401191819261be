using FluentValidation;
using callerio.biOnyx.Shared.Helpers;

namespace callerio.biOnyx.Shared.Models.DTO.Support
{
    /// <summary>
    /// Message for ongoing transaction
    /// </summary>
    public class SupportDataRecodeCmtNotificationRequestDto
    {
        /// <summary>
        /// Original request.
        /// </summary>
        public SupFilesInfoRequestDto Request { get; set; }

        /// <summary>
        /// User informations
        /// </summary>
        public SupportUserInfoDto User { get; set; }

        /// <summary>
        /// Parameterless constructor for JSON; it leaves both parts null, which IsValid rejects.
        /// </summary>
        public SupportDataRecodeCmtNotificationRequestDto()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="request"></param>
        /// <param name="user"></param>
        public SupportDataRecodeCmtNotificationRequestDto(SupFilesInfoRequestDto request, SupportUserInfoDto user)
        {
            Request = request;
            User = user;
        }


        /// <summary>
        /// Check data.
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            // The null checks run first; the request check also requires a non-empty time range.
            return Request != null && User != null && Request.IsValid() && User.IsValid();
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return "{" + $"{nameof(Request)}={Request}, {nameof(User)}={User}" + "}";
        }
    }
}
