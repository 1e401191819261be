/*
 * Carries the data for inviting a user to a system: email, role, target system, an optional UTC
 * time window, permissions, encrypted system keys, group and mail language. Equality compares most
 * of these fields by value, and the hash stays consistent with it by using only the permission
 * count rather than the list contents.
 */
using callerio.biOnyx.Shared.Models.DTO.User;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace callerio.biOnyx.Shared.Models.DTO.Invitation
{
#nullable enable
    [TypewriterEnabled]
    public class InviteUserDTO
    {
        public InviteUserDTO()
        {

        }

        /// <summary>
        /// Rejects a null email with ArgumentNullException; both window bounds default to null, and
        /// Permissions and EncryptedSysKeys stay null.
        /// </summary>
        public InviteUserDTO(string invitedEmail, UserRole invitedUserRole, Guid invitedSystemId, DateTime? startTimestampUtc = null,
            DateTime? endTimestampUtc = null)
        {
            InvitedEmail = invitedEmail ?? throw new ArgumentNullException(nameof(invitedEmail));
            InvitedUserRole = invitedUserRole;
            InvitedSystemId = invitedSystemId;
            StartTimestampUtc = startTimestampUtc;
            EndTimestampUtc = endTimestampUtc;
        }

        public Guid? InvitationId { get; set; }
        public string InvitedEmail { get; set; }
        #nullable disable
        /// <summary>
        /// Objects built by the parameterless constructor keep this role unless it is set
        /// afterwards.
        /// </summary>
        public UserRole InvitedUserRole { get; set; } = UserRole.CallerioPartner;
        public Guid InvitedSystemId { get; set; }

        public DateTime? StartTimestampUtc { get; set; }
        public DateTime? EndTimestampUtc { get; set; }

        public List<UserPermissionDTO> Permissions { get; set; }

        /// <summary>
        /// ECDH encrypted system key
        /// </summary>
        public List<InvitationSystemKeyDTO> EncryptedSysKeys { get; set; }

        /// <summary>
        /// Determines where the created user should be put into
        /// </summary>
        #nullable enable
        public int? GroupId { get; set; }

        /// <summary>
        /// ISO code of the language that the user wants to use to see the email
        /// </summary>
        public string? TwoLetterIsoLangCode { get; set; }

        /// <summary>
        /// Permissions match when both refer to the same list or both are null, or when both hold
        /// equal elements in the same order; InvitationId and EncryptedSysKeys are not compared.
        /// </summary>
        public override bool Equals(object? obj)
        {
            return obj is InviteUserDTO dTO &&
                   InvitedEmail == dTO.InvitedEmail &&
                   InvitedUserRole == dTO.InvitedUserRole &&
                   InvitedSystemId.Equals(dTO.InvitedSystemId) &&
                   StartTimestampUtc == dTO.StartTimestampUtc &&
                   EndTimestampUtc == dTO.EndTimestampUtc &&
                   (Permissions == dTO.Permissions ||
                    (Permissions != null && dTO.Permissions != null && Permissions.SequenceEqual(dTO.Permissions))) &&
                   GroupId == dTO.GroupId &&
                   TwoLetterIsoLangCode == dTO.TwoLetterIsoLangCode;
        }

        /// <summary>
        /// Equal objects have identical or sequence-equal Permissions and so the same count; lists
        /// [a, b] and [b, a] hash alike yet are unequal, which hashing allows.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(InvitedEmail, InvitedUserRole, InvitedSystemId,
                StartTimestampUtc, EndTimestampUtc, Permissions?.Count, GroupId, TwoLetterIsoLangCode);
        }
    }
}
