/*
 * Immutable pair of URL and access token used to connect for notifications, plus a validator for
 * both.
 */
using System;
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.Enrollment
{
    public class NotificationConnectionInfoDTO
    {
        /// <summary>
        /// Null arguments throw here, but empty strings are accepted. Only the validator's NotEmpty
        /// rules reject "" and whitespace.
        /// </summary>
        public NotificationConnectionInfoDTO(string url, string accessToken)
        {
            Url = url ?? throw new ArgumentNullException(nameof(url));
            AccessToken = accessToken ?? throw new ArgumentNullException(nameof(accessToken));
        }

        /// <summary>
        /// Get-only, so the value is fixed once constructed.
        /// </summary>
        public string Url { get; }

        public string AccessToken { get; }
    }

    public class NotificationConnectionInfoDTOValidator : AbstractValidator<NotificationConnectionInfoDTO>
    {
        public NotificationConnectionInfoDTOValidator()
        {
            RuleFor(dto => dto.Url)
                .NotEmpty();
            RuleFor(dto => dto.AccessToken)
                .NotEmpty();
        }
    }
}
