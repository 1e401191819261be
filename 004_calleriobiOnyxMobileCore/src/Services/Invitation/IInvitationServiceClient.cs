/*
 * Declares the invitation calls: sending an invitation, accepting or verifying one by its Guid
 * with a client id, checking whether an email already has an invitation in a system, cancelling,
 * and listing or fetching invitations for the current user.
 */
using callerio.biOnyx.Shared.Models.DTO.Invitation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Services.Invitation
{
    public interface IInvitationServiceClient
    {
        Task<Guid> SendInvitationAsync(InviteUserDTO invitation);
        /// <summary>
        /// Unlike SendInvitationAsync, which returns a Guid, this variant returns a string.
        /// </summary>
        Task<String> SendInvitationSecureAsync(InviteUserDTO invitation);
        Task<AcceptInvitationResultDTO> AcceptInvitationAsync(Guid onboardingInvitationID, String twoLetterIsoLangCode, String clientId);
        Task<AcceptInvitationResultDTO> VerifyInvitationAsync(Guid onboardingInvitationID, String clientId);
        Task<Boolean> CheckInvitationForEmailExistsAsync(String email, Guid systemId);
        Task CancelInvitationAsync(Guid invitationId);
        Task<IEnumerable<InvitationDTO>> GetAllPendingInvitationsForUserAsync(); 
        Task<InvitationDTO> GetInvitationByIdAsync(Guid invitationId);
        Task<bool> InsureTemplateSyncActiveAsync();
        
    }
}
