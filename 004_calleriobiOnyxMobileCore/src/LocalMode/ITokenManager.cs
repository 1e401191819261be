/*
 * Creates and exchanges recovery and invitation tokens, removes invitations and changes a user's
 * role. Each user-specific call is keyed by the user's Guid.
 */
using callerio.biOnyx.Mobile.Core.LocalMode.DataModel;
using callerio.biOnyx.Shared.Models.DTO.User;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.LocalMode
{
    public interface ITokenManager
    {
        Task<Token> CreateRecoveryTokenAsync(CancellationToken cancellationToken);

        Task ExchangeRecoveryTokenAsync(Token recoveryToken, CancellationToken cancellationToken = default);

        Task<Token> CreateInvitationTokenAsync(Guid userId, CancellationToken cancellationToken);

        Task RemoveInvitationTokenAsync(Guid userId, CancellationToken cancellationToken);

        /// <summary>
        /// Unlike ExchangeRecoveryTokenAsync, this returns a Token, and its cancellation token is
        /// optional.
        /// </summary>
        Task<Token> ExchangeInvitationTokenAsync(Token invitationToken, CancellationToken cancellationToken = default);

        Task UpdateUserAsync(Guid userId, UserRole newRole, CancellationToken cancellationToken);
    }
}
