/*
 * Describes one invitation to a system. It records who invited whom, by user id and by email
 * address, and the status and role of the invitation. It also holds an optional time window,
 * optional permissions, and the encrypted system keys that go with it. The class only carries data
 * and has no logic of its own.
 */
using System;
using System.Collections.Generic;

using callerio.biOnyx.Shared.Models.DTO.User;

#nullable enable

namespace callerio.biOnyx.Shared.Models.DTO.Invitation
{
    [TypewriterEnabled]
    public class InvitationDTO
    {
        public Guid Id { get; set; }

        /// <summary>
        /// The timestamp when this invitaion was created. The timestamp is in UTC!
        /// </summary>
        public DateTime Timestamp { get; set; }

        public Guid InvitingUserId { get; set; }

        public string InvitedEmail { get; set; }

        /// <summary>
        /// This is nullable, unlike InvitingUserId, so an invitation can exist without an id for
        /// the invited user.
        /// </summary>
        public Guid? InvitedUserId { get; set; }

        public string InvitingEmail { get; set; }

        public Guid SystemId { get; set; }

        public InvitationStatusEnum Status { get; set; }

        public UserRole InvitedUserRole { get; set; }

        public int InvitedGroupId { get; set; }

        public IReadOnlyList<UserPermissionDTO>? Permissions { get; set; }

        /// <summary>
        /// Both ends of the window are optional, and their names mark them as UTC values, in line
        /// with Timestamp.
        /// </summary>
        public DateTime? StartTimestampUtc { get; set; }
        public DateTime? EndTimestampUtc { get; set; }

        /// <summary>
        /// This has the same element type as AcceptInvitationResultDTO.EncryptedSysKeys.
        /// </summary>
        public IReadOnlyList<InvitationSystemKeyDTO> EncryptedSysKeys { get; set; }

        public string SystemName { get; set; }
    }
}
