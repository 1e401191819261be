using FluentValidation;
using callerio.biOnyx.Shared.Helpers;

namespace callerio.biOnyx.Shared.Models.DTO.Support
{
    /// <summary>
    /// Message for ongoing transaction
    /// </summary>
    public class SupportActionCmtNotificationRequestDto
    {
        /// <summary>
        /// Original request.
        /// </summary>
        public SupActionRequestDto Request { get; set; }

        /// <summary>
        /// User informations
        /// </summary>
        public SupportUserInfoDto User { get; set; }

        /// <summary>
        /// Parameterless constructor for JSON; it leaves both parts null, which IsValid rejects.
        /// </summary>
        public SupportActionCmtNotificationRequestDto()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="request"></param>
        /// <param name="user"></param>
        public SupportActionCmtNotificationRequestDto(SupActionRequestDto request, SupportUserInfoDto user)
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
            // The null checks run first so the nested IsValid calls cannot throw on a missing
            // part.
            return Request != null && User != null && Request.IsValid() && User.IsValid();
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return "{" + $"{nameof(Request)}={Request}, {nameof(User)}={User}" + "}";
        }
    }
}
