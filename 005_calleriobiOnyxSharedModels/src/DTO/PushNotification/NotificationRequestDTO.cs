/*
 * Assembles a push request: the given properties gain a content-available entry, and each user id
 * becomes a target tag, joined with "silent" for silent pushes.
 */
using FluentValidation;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace callerio.biOnyx.Shared.Models.DTO.PushNotification
{
    [ExcludeFromCodeCoverage]
    public class NotificationRequestDTO
    {
        public Dictionary<string, string> Properties { get; set; }

        public string[] Tags { get; set; } = Array.Empty<string>();

        public NotificationRequestDTO(Dictionary<string, string> properties, IEnumerable<Guid> userIds, bool silent = false)
        {
            Properties = properties;
            // Writes into the caller's dictionary, and Add throws if it already holds
            // "content-available".
            Properties.Add("content-available", "1");

            // For a silent push, user id abc becomes "silent&&abc"; otherwise it is just "abc".
            Tags = userIds.Select(userId => silent ? NotificationHelpers.ConcatExpressionTags("silent", userId.ToString()) : userId.ToString()).ToArray();
        }
    }

    public class NotificationRequestDTOValidator : AbstractValidator<NotificationRequestDTO>
    {
        public NotificationRequestDTOValidator()
        {
            RuleFor(dto => dto.Properties).NotNull();
            RuleFor(dto => dto.Tags).NotNull();
        }
    }
}
