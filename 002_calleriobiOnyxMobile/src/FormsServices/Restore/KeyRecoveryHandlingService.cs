/*
 * Runs the system key recovery exchange between a system admin who needs the key and a helping
 * admin. The requester creates a request naming the helper. The helper responds: it derives a
 * password and key bytes from the request id, encrypts the system key with those bytes and posts
 * the response. It then returns the password, which ShareSheetAsync can put into shareable text.
 * The requester completes by fetching the recovery, decrypting the returned keys with that
 * password and saving the key through the system key handling service. Cleanup of notifications,
 * the recovery record and other memberships starts without being awaited, after the main step
 * succeeds.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AsyncAwaitBestPractices;
using callerio.biOnyx.Mobile.Core;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Exceptions;
using callerio.biOnyx.Mobile.Core.Security.SystemKey;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.KeyRecovery;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.FormsServices.Invitation;
using callerio.biOnyx.Shared.Models.DTO.SystemKeyRecovery;
using callerio.biOnyx.Shared.Models.DTO.User;
using Microsoft.Extensions.Logging;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace callerio.biOnyx.Mobile.FormsServices.Restore;

public class KeyRecoveryHandlingService : IKeyRecoveryHandlingService
{
    private readonly IServiceClientProvider<IUserServiceClient> userServiceClientProvider;

    private readonly ISystemKeyHandlingService systemKeyHandlingService;

    private readonly ILogger<KeyRecoveryHandlingService> logger;

    private readonly IKeyRecoveryService keyRecoveryService;

    private readonly IAppStateService appStateService;

    private readonly IInvitationService invitationService;

    private readonly IShare share;

    /// <summary>
    /// Reads the provider's client on every use instead of caching it, so each call uses whatever
    /// client the provider holds at that moment.
    /// </summary>
    private IUserServiceClient UserClient => userServiceClientProvider.ServiceClient;

    public KeyRecoveryHandlingService(IServiceClientProvider<IUserServiceClient> userServiceClientProvider,
                                      ISystemKeyHandlingService systemKeyHandlingService,
                                      IKeyRecoveryService keyRecoveryService,
                                      IAppStateService appStateService,
                                      IInvitationService invitationService,
                                      IShare share,
                                      ILogger<KeyRecoveryHandlingService> logger)
    {
        this.systemKeyHandlingService = systemKeyHandlingService ?? throw new ArgumentNullException(nameof(systemKeyHandlingService));
        this.userServiceClientProvider = userServiceClientProvider ?? throw new ArgumentNullException(nameof(userServiceClientProvider));
        this.logger = logger ?? throw new ArgumentException(null, nameof(logger));
        this.keyRecoveryService = keyRecoveryService ?? throw new ArgumentException(null, nameof(keyRecoveryService));
        this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
        this.invitationService = invitationService ?? throw new ArgumentNullException(nameof(invitationService));
        this.share = share ?? throw new ArgumentException(null, nameof(share));
    }

    /// <summary>
    /// The current user becomes the requesting system admin. A missing admin id or current system
    /// id becomes Guid.Empty through GetValueOrDefault instead of throwing. Returns the Guid given
    /// back by the key recovery service.
    /// </summary>
    public async Task<Guid> HandleNewRequestAsync(UserOverviewDTO requestedAdmin)
    {
        var currentUser = await UserClient.GetCurrentUserAsync().ConfigureAwait(true);

        KeyRecoveryRequestDTO requestDto = new KeyRecoveryRequestDTO
        {
            SystemAdminUserId = currentUser.UserId,
            AdminUserId = requestedAdmin.UserId.GetValueOrDefault(),
            SystemId = appStateService.GetCurrentSystemId().GetValueOrDefault(),
        };

        return await keyRecoveryService.RequestKeyRecoveryAsync(requestDto).ConfigureAwait(true);
    }

    /// <summary>
    /// Runs on the helping admin's side. The key bytes must exist before encryption. The response
    /// is posted before the notification is deleted, so a failed post leaves the notification in
    /// place. The plain password is returned to the caller and is not part of the DTO.
    /// </summary>
    public async Task<string> HandleResponseToRecoveryRequestAsync(Guid requestId,
                                                                   Guid requestedSystem,
                                                                   Guid systemAdmin)
    {
        var currentUser = await UserClient.GetCurrentUserAsync().ConfigureAwait(true);

        var (password, keyBytes) = invitationService.GenerateInvitationKey(requestId);

        var sysKey = await systemKeyHandlingService.GetSystemKeyAsync(requestedSystem).ConfigureAwait(true);

        var encryptedSysKey = invitationService.EncrpytAllSysKey(sysKey, keyBytes);
        var keyRecoveryResponseDto = new KeyRecoveryResponseDTO()
        {
            RecoveryId = requestId,
            AdminUserId = currentUser.UserId,
            SystemAdminUserId = systemAdmin,
            SystemId = requestedSystem,
            EncryptedSysKeys = encryptedSysKey,
        };

        await keyRecoveryService.ResponseKeyRecoveryAsync(keyRecoveryResponseDto).ConfigureAwait(true);

        // Not awaited, so a failed deletion does not affect the returned password.
        invitationService.DeleteNotificationAsync(requestId).SafeFireAndForget();

        return password;
    }

    /// <summary>
    /// Runs on the requester's side with the password received from the helper. Every failure is
    /// logged and rethrown.
    /// </summary>
    public async Task HandleCompleteRequestAsync(Guid requestId, string password)
    {
        var currentUser = await UserClient.GetCurrentUserAsync().ConfigureAwait(true);
        try
        {
            var keyRecoveryDto = new KeyRecoveryCompleteDTO()
            {
                SystemAdminUserId = currentUser.UserId,
                SystemId = appStateService.GetCurrentSystemId().GetValueOrDefault(),
                RequestId = requestId
            };
            var updatedRecovery = await keyRecoveryService.CompletedKeyRecoveryAsync(keyRecoveryDto).ConfigureAwait(true);

            // Failed, DecryptionFailed and Expired stop the flow before any decryption; every
            // other status continues.
            if (updatedRecovery.Status is KeyRecoveryResultStatus.Failed or KeyRecoveryResultStatus.DecryptionFailed or KeyRecoveryResultStatus.Expired)
            {
                logger.LogError("HandleCompleteRequestAsync: System Key Recovery failed");
                throw new KeyRecoveryException("HandleCompleteRequestAsync: System Key Recovery failed",
                    updatedRecovery.Status);
            }

            SysKey sysKey;
            // Wraps any decryption error in a KeyRecoveryException with DecryptionFailed, so
            // callers get a status; the original exception is only logged.
            try
            {
#pragma warning disable ET001 // Catching base exception hides derived exceptions
                sysKey = await invitationService.DecryptSystemKeyAsync(updatedRecovery.EncryptedSysKeys,
                                                                          password, requestId)
                                                   .ConfigureAwait(true);
#pragma warning restore ET001 // Catching base exception hides derived exceptions
            }
            catch (Exception e)
            {
                logger.LogError(e, "HandleCompleteRequestAsync: Cannot decrypt system key");
                throw new KeyRecoveryException("HandleCompleteRequestAsync: Cannot decrypt system key",
                    KeyRecoveryResultStatus.DecryptionFailed);
            }

            // Uses the system id from the recovery record rather than the app state, so the key is
            // saved for the system the helper encrypted.
            await systemKeyHandlingService.SaveSysKeyToStorageAndCloudAsync(sysKey, updatedRecovery.SystemId)
                                          .ConfigureAwait(true);

            // Both cleanups start only after the key is saved and are not awaited, so their errors
            // never reach the caller.
            keyRecoveryService.DeleteKeyRecoveryAsync(requestId).SafeFireAndForget();
            RemoveFromInvitedSystemsAsync(currentUser).SafeFireAndForget();
        }
        catch (Exception e)
        {
            // Rethrows unchanged, so a KeyRecoveryException raised above keeps its status.
            logger.LogError("Accept Invitation failed: system key may not decrypted", e);
            throw;
        }
    }

    /// <summary>
    /// Removes the current user from each system where their role is not MainAdmin and that is not
    /// the current system. Example: A (MainAdmin), B (current) and C (other role) leads to only C
    /// being removed. Removals run one at a time, and an error stops the rest.
    /// </summary>
    private async Task RemoveFromInvitedSystemsAsync(UserDTO currentUser)
    {
        var systems = (await UserClient.GetSystemsForCurrentUserAsync().ConfigureAwait(true))
                     .Where(s => s.UserRole != UserRole.MainAdmin && s.SystemId != appStateService.GetCurrentSystemId().GetValueOrDefault());
        foreach (var userSystemDto in systems)
        {
            await UserClient.RemoveFromSpecifiedSystemAsync(currentUser.UserId, userSystemDto.SystemId).ConfigureAwait(true);
        }
    }

    /// <summary>
    /// Cancels on the server first; the notification is deleted only if cancellation did not throw.
    /// </summary>
    public async Task CancelRequestAsync(Guid requestId)
    {
        await keyRecoveryService.CancelKeyRecoveryAsync(requestId).ConfigureAwait(true);
        invitationService.DeleteNotificationAsync(requestId).SafeFireAndForget();
    }

    /// <summary>
    /// The localized text takes the display name as its first placeholder and the password as its
    /// second; one localized title serves as both subject and title.
    /// </summary>
    public async Task ShareSheetAsync(string password, string userDisplayName)
    {
        await share.RequestAsync(new ShareTextRequest()
        {
            Subject = Translations.SystemKeyRecoveryLinkTitle,
            Title = Translations.SystemKeyRecoveryLinkTitle,
            Text = string.Format(Translations.SystemKeyRecoveryLinkText,
                userDisplayName,
                password),
        }).ConfigureAwait(true);
    }
}
