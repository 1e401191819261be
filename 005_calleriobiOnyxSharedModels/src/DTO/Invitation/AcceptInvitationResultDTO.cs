/*
 * Carries the result of accepting an invitation: the system, the acceptance status and an optional
 * list of encrypted system keys.
 */
using System;
using System.Collections.Generic;

#nullable enable

namespace callerio.biOnyx.Shared.Models.DTO.Invitation
{
    [TypewriterEnabled]
    public class AcceptInvitationResultDTO
    {
        public Guid SystemId { get; set; }

        public AcceptInvitationStatus AcceptanceStatus { get; set; }

        public List<InvitationSystemKeyDTO>? EncryptedSysKeys { get; set; }

        /// <summary>
        /// The key list is left out of the text, so two results that differ only in their keys
        /// print the same.
        /// </summary>
        public override string ToString()
        {
            return $"{{{nameof(SystemId)}={SystemId}, {nameof(AcceptanceStatus)}={AcceptanceStatus}}}";
        }
    }
}
