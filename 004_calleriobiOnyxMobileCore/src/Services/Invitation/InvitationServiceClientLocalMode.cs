/*
 * Implements the invitation client for local mode, where every member throws
 * NotImplementedException. These methods are not async, so the exception is thrown when the method
 * is called, before any task exists. A caller gets no faulted task to await. Callers must
 * therefore avoid these calls in local mode or catch the exception around the call itself.
 */
using callerio.biOnyx.Shared.Models.DTO.Invitation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Services.Invitation
{
    public class InvitationServiceClientLocalMode : IInvitationServiceClient
    {
        public Task<AcceptInvitationResultDTO> AcceptInvitationAsync(Guid onboardingInvitationID, string twoLetterIsoLangCode, string clientId)
            => throw new NotImplementedException();

        public Task CancelInvitationAsync(Guid invitationId) => throw new NotImplementedException();

        public Task<bool> CheckInvitationForEmailExistsAsync(string email, Guid systemId) => throw new NotImplementedException();

        public Task<IEnumerable<InvitationDTO>> GetAllPendingInvitationsForUserAsync() => throw new NotImplementedException();

        public Task<InvitationDTO> GetInvitationByIdAsync(Guid invitationId) => throw new NotImplementedException();

        public Task<bool> InsureTemplateSyncActiveAsync() => throw new NotImplementedException();

        public Task<Guid> SendInvitationAsync(InviteUserDTO invitation) => throw new NotImplementedException();

        public Task<string> SendInvitationSecureAsync(InviteUserDTO invitation) => throw new NotImplementedException();

        public Task<AcceptInvitationResultDTO> VerifyInvitationAsync(Guid onboardingInvitationID, string clientId)
            => throw new NotImplementedException();
    }
}
