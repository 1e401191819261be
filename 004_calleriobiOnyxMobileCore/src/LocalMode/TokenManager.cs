/*
 * Manages the tokens of a local-mode system: it creates and redeems recovery and invitation
 * tokens, withdraws invitations and changes user roles. Each operation loads the LocalModeSystem
 * through the state synchronizer and, where a token is needed, asks the connected device over the
 * JSON-RPC channel to issue it. It then records a TokenReference, built only from the token id and
 * scopes, on the affected user and saves the whole model back. The two redeem methods store the
 * new access token before they reload the model.
 */
namespace callerio.biOnyx.Mobile.Core.LocalMode
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using callerio.biOnyx.Device.DeviceCommunication.Clients;
    using callerio.biOnyx.Device.DeviceCommunication.CommandsData.IssueToken;
    using callerio.biOnyx.Mobile.Core.AppState;
    using callerio.biOnyx.Mobile.Core.LocalMode.DataModel;
    using callerio.biOnyx.Mobile.Core.Services.Common;
    using callerio.biOnyx.Shared.Models.DTO.AccessProperty;
    using callerio.biOnyx.Shared.Models.DTO.User;
    using Xamarin.Essentials.Interfaces;

    public sealed class TokenManager : ITokenManager
    {
        private readonly IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider;
        private readonly IDeviceInfo deviceInfo;

        /// <summary>
        /// Resolved from the provider on every access rather than cached, so each call uses
        /// whichever client the provider currently holds.
        /// </summary>
        private IStateSynchronizer StateSynchronizer
        {
            get { return this.stateSynchronizerProvider.ServiceClient; }
        }
        
        private IAppStateService AppStateService { get; }
        
        /// <summary>
        /// Resolved through AppStateService at each use, so requests go to whichever device
        /// connection is current at that moment.
        /// </summary>
        private IJsonRpcChannelClient JsonRpcChannelClient
        {
            get { return this.AppStateService.CurrentDeviceConnection.JsonRpcClient; }
        }

        public TokenManager(IAppStateService appStateService, IDeviceInfo deviceInfo, IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider)
        {
            // All three dependencies are mandatory; passing null throws ArgumentNullException at
            // construction.
            this.AppStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.stateSynchronizerProvider = stateSynchronizerProvider ?? throw new ArgumentNullException(nameof(stateSynchronizerProvider));
            this.deviceInfo = deviceInfo ?? throw new ArgumentNullException(nameof(deviceInfo));
        }
        
        public async Task<Token> CreateRecoveryTokenAsync(CancellationToken cancellationToken)
        {
            callerio.biOnyx.Mobile.Core.LocalMode.DataModel.LocalModeSystem dataModel = await this.StateSynchronizer.LoadAsync(false, cancellationToken, false).ConfigureAwait(false);
            // The caller's current access token both identifies the acting user and authorizes the
            // device request below.
            Token callingToken = this.StateSynchronizer.GetAccessToken();
            
            callerio.biOnyx.Mobile.Core.LocalMode.DataModel.User currentUser = this.StateSynchronizer.GetUser(dataModel, callingToken);

            // Non-administrators get a placeholder Token whose id is fixed text; no token is
            // issued and nothing is saved.
            if (currentUser.Role != UserRole.Administrator)
            {
                return new Token("noAdminNoRecoveryToken");
            }

            // The recovery token inherits exactly the scopes of the caller's current access token.
            // For an administrator token issued with GetScopes, those are UseAppFunction and
            // AdministrateAccessProperties.
            ISet<IssueScope> newScopes = this.StateSynchronizer.GetAccessToken().GetScopes();
            
            // The caller's token value is sent as the credential that authorizes issuing the
            // recovery token.
            IssueTokenResult issueResult = await this.JsonRpcChannelClient.IssueTokenAsync(TokenType.RecoveryToken, newScopes.ToArray(), callingToken.Value, cancellationToken).ConfigureAwait(false);

            Token recoveryToken = new Token(issueResult.TokenId)
            {
                TokenType = TokenType.RecoveryToken,
                Value = issueResult.Token
            };

            // Only the id and scopes go into the model, and any earlier RecoveryToken reference is
            // replaced.
            currentUser.RecoveryToken = new TokenReference(recoveryToken.TokenId)
            {
                NewScopes = recoveryToken.GetScopes(),                
            };
            
            // The model is saved only after the device has issued the token, so a cancelled or
            // failed issue leaves the stored model unchanged.
            await this.StateSynchronizer.SaveAsync(dataModel, cancellationToken).ConfigureAwait(false);

            return recoveryToken;
        }
        
        public async Task ExchangeRecoveryTokenAsync(Token recoveryToken, CancellationToken cancellationToken)
        {
            // No scopes are passed; the recovery token value alone is the credential for this
            // request.
            IssueTokenResult issueResult = await this.JsonRpcChannelClient.IssueTokenAsync(TokenType.AccessToken, null, recoveryToken.Value, cancellationToken).ConfigureAwait(false);
            
            Token newAccessToken = new Token(issueResult.TokenId)
            {
                TokenType = TokenType.AccessToken,
                Value = issueResult.Token
            };
            
            // This must come before the reload below, which then runs with the new access token
            // already stored.
            await this.StateSynchronizer.SetAccessTokenAsync(newAccessToken, cancellationToken).ConfigureAwait(false);
            
            callerio.biOnyx.Mobile.Core.LocalMode.DataModel.LocalModeSystem dataModel = await this.StateSynchronizer.LoadAsync(reload: true, cancellationToken: cancellationToken).ConfigureAwait(false);

            // The user is found through the recovery token, not through the new access token.
            callerio.biOnyx.Mobile.Core.LocalMode.DataModel.User user = this.StateSynchronizer.GetUser(dataModel, recoveryToken);

            // Single requires the user to hold exactly one mobile client; zero or several throw
            // InvalidOperationException before anything is saved. That client's token reference is
            // replaced by one for the new access token.
            user.MobileClients.Single().AccessToken = new TokenReference(newAccessToken.TokenId);
            // Removes the recovery token reference once it has been exchanged.
            user.RecoveryToken = null;
                        
            await this.StateSynchronizer.SaveAsync(dataModel, cancellationToken).ConfigureAwait(false);
        }
        
        public async Task<Token> CreateInvitationTokenAsync(Guid userId, CancellationToken cancellationToken)
        {
            // Forces a reload, so the role read below comes from a fresh load of the model.
            callerio.biOnyx.Mobile.Core.LocalMode.DataModel.LocalModeSystem dataModel = await this.StateSynchronizer.LoadAsync(reload: true, cancellationToken: cancellationToken).ConfigureAwait(false);

            Token callingToken = this.StateSynchronizer.GetAccessToken();
            
            // A fresh client id is sent to the device with the request; the user's MobileClients
            // are not changed here.
            Guid newMobileClientId = Guid.NewGuid();

            // Find throws LocalModeDataModelException for an unknown userId, before any token is
            // issued.
            callerio.biOnyx.Mobile.Core.LocalMode.DataModel.User invitedUser = dataModel.Users.Find(userId);

            // Throws NotSupportedException for any role other than Administrator and
            // UserWithAppFunctions, for example Deactivated. This also happens before the device
            // is contacted.
            ISet<IssueScope> newScopes = GetScopes(invitedUser.Role);
            
            IssueTokenResult issueResult = await this.JsonRpcChannelClient.IssueTokenAsync(TokenType.InvitationToken, newScopes.ToArray(), newMobileClientId, callingToken.Value, cancellationToken).ConfigureAwait(false);

            Token invitationToken = new Token(issueResult.TokenId)
            {
                TokenType = TokenType.InvitationToken,
                Value = issueResult.Token,
            };

            // GetScopes builds a new set on each call, so the reference holds its own set, equal
            // to the scopes sent to the device.
            invitedUser.InvitationToken = new TokenReference(invitationToken.TokenId)
            {
                NewScopes = GetScopes(invitedUser.Role),
            };

            await this.StateSynchronizer.SaveAsync(dataModel, cancellationToken).ConfigureAwait(false);

            return invitationToken;
        }

        public async Task RemoveInvitationTokenAsync(Guid userId, CancellationToken cancellationToken)
        {
            // No device call is made here; only the model changes.
            callerio.biOnyx.Mobile.Core.LocalMode.DataModel.LocalModeSystem dataModel = await this.StateSynchronizer.LoadAsync(reload: true, cancellationToken: cancellationToken).ConfigureAwait(false);

            callerio.biOnyx.Mobile.Core.LocalMode.DataModel.User invitedUser = dataModel.Users.Find(userId);
            // Together, these three steps put the user back to deactivated, with no clients and no
            // pending invitation.
            invitedUser.MobileClients.Clear();
            invitedUser.Role = UserRole.Deactivated;
            invitedUser.InvitationToken = null;

            await this.StateSynchronizer.SaveAsync(dataModel, cancellationToken).ConfigureAwait(false);
        }
        
        public async Task<Token> ExchangeInvitationTokenAsync(Token invitationToken, CancellationToken cancellationToken)
        {
            // The invitation token value is the credential, and no scopes are passed.
            IssueTokenResult issueResult = await this.JsonRpcChannelClient.IssueTokenAsync(TokenType.AccessToken, null, invitationToken.Value, cancellationToken).ConfigureAwait(false);
            
            Token newAccessToken = new Token(issueResult.TokenId)
            {
                TokenType = TokenType.AccessToken,
                Value = issueResult.Token,
            };
            
            // As with recovery, the new access token is stored before the reload.
            await this.StateSynchronizer.SetAccessTokenAsync(newAccessToken, cancellationToken).ConfigureAwait(false);
            
            callerio.biOnyx.Mobile.Core.LocalMode.DataModel.LocalModeSystem dataModel = await this.StateSynchronizer.LoadAsync(reload: true, cancellationToken: cancellationToken).ConfigureAwait(false);
                        
            callerio.biOnyx.Mobile.Core.LocalMode.DataModel.User invitedUser = this.StateSynchronizer.GetUser(dataModel, invitationToken);
            // Each Single call requires exactly one mobile client in the reloaded model; zero or
            // several throw before saving. That client receives the new access token, and this
            // phone's name and type from IDeviceInfo.
            invitedUser.MobileClients.Single().AccessToken = new TokenReference(newAccessToken.TokenId);
            invitedUser.MobileClients.Single().DeviceName = this.deviceInfo.Name;
            invitedUser.MobileClients.Single().DeviceType = this.deviceInfo.DeviceType.ToString();
            invitedUser.InvitationToken = null;

            await this.StateSynchronizer.SaveAsync(dataModel, cancellationToken).ConfigureAwait(false);

            // Unlike the recovery exchange, this method also returns the new access token to the
            // caller.
            return newAccessToken;
        }
        
        /// <summary>
        /// Like the other methods this loads the system from the connected device.
        /// </summary>
        public async Task UpdateUserAsync(Guid userId, UserRole newRole, CancellationToken cancellationToken)
        {
            // Uses reload: false, unlike the invitation methods, which pass true.
            callerio.biOnyx.Mobile.Core.LocalMode.DataModel.LocalModeSystem dataModel = await this.StateSynchronizer.LoadAsync(reload: false, cancellationToken: cancellationToken).ConfigureAwait(false);
            
            callerio.biOnyx.Mobile.Core.LocalMode.DataModel.User invitedUser = dataModel.Users.Find(userId);
            
            // The role is assigned before the checks below. If any of them throws, SaveAsync is
            // never reached and nothing is persisted.
            invitedUser.Role = newRole;

            if (newRole == UserRole.Deactivated)
            {
                // Deactivation drops every client and with them their access token references, and
                // no scopes are computed.
                invitedUser.MobileClients.Clear();
            }
            else
            {
                // Any other role needs exactly one client; Single throws otherwise.
                TokenReference invitedUserAccessToken = invitedUser.MobileClients.Single().AccessToken;

                if (invitedUserAccessToken == null)
                {
                    // A client that has never received an access token cannot take a role change.
                    throw new InvalidOperationException();
                }

                // Rewrites the scopes on the existing reference. For example, moving from
                // Administrator to UserWithAppFunctions shrinks them to UseAppFunction alone.
                // Roles that GetScopes does not handle throw here.
                invitedUserAccessToken.NewScopes = GetScopes(newRole);
            }

            await this.StateSynchronizer.SaveAsync(dataModel, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Maps a role to the scopes a token for that role carries, returning a new set on each
        /// call.
        /// </summary>
        private static ISet<IssueScope> GetScopes(UserRole userRole)
        {
            switch (userRole)
            {
                case UserRole.Administrator:
                    return new HashSet<IssueScope>
                    {
                        IssueScope.UseAppFunction,
                        IssueScope.AdministrateAccessProperties,
                    };
                case UserRole.UserWithAppFunctions:
                    return new HashSet<IssueScope>
                    {
                        IssueScope.UseAppFunction,
                    };
                default:
                    // Reached for every role other than the two above, including Deactivated.
                    throw new NotSupportedException("Invitation tokens can only be created for user roles Administrator and UserWithAppFunctions.");
                    
            }
        }
    }
}
