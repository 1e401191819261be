/*
 * Guards actions that need the backup key to be present on this device. Each public method first
 * asks the backup key handling service whether a valid backup key is stored, and if one is, the
 * action goes ahead as usual. If none is stored, one method asks the user whether to reset the
 * backup code. Another tells the user that a backup code is required. The third regenerates the
 * current system's key when that system is the user's own, then sends navigation through the page
 * where the backup code is written down. The user and system service clients are read from their
 * providers each time they are used.
 */
using System;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Restore;
using callerio.biOnyx.Mobile.Core.Security.SystemKey;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.System;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.FormsServices.Navigation;
using Prism.Navigation;
using Shiny;

namespace callerio.biOnyx.Mobile.FormsServices.Security
{
    public class NoBackupKeyManager : INoBackupKeyManager
    {
        private readonly IBackupKeyHandlingService backupKeyHandlingService;
        private readonly ISystemKeyHandlingService systemKeyHandlingService;
        private readonly IAppStateService appStateService;
        private readonly IUserInteractionService userInteractionService;
        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
        private readonly IServiceClientProvider<ISystemServiceClient> systemClientProvider;

        /// <summary>
        /// The provider's client is read on every access instead of being stored in a field.
        /// </summary>
        private IUserServiceClient UserClient => userClientProvider.ServiceClient;

        private ISystemServiceClient SystemClient => systemClientProvider.ServiceClient;

        public NoBackupKeyManager(
            IUserInteractionService userInteractionService,
            IBackupKeyHandlingService backupKeyHandlingService,
            ISystemKeyHandlingService systemKeyHandlingService,
            IAppStateService appStateService,
            IServiceClientProvider<IUserServiceClient> userClientProvider,
            IServiceClientProvider<ISystemServiceClient> systemClientProvider)
        {
            // A null dependency stops construction; these four throw ArgumentException, while the
            // two providers throw ArgumentNullException.
            this.backupKeyHandlingService = backupKeyHandlingService ?? throw new ArgumentException(null, nameof(backupKeyHandlingService));
            this.systemKeyHandlingService = systemKeyHandlingService ?? throw new ArgumentException(null, nameof(systemKeyHandlingService));
            this.appStateService = appStateService ?? throw new ArgumentException(null, nameof(appStateService));
            this.userInteractionService = userInteractionService ?? throw new ArgumentException(null, nameof(userInteractionService));
            this.userClientProvider = userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
            this.systemClientProvider = systemClientProvider ?? throw new ArgumentNullException(nameof(systemClientProvider));
        }

        /// <summary>
        /// Shows a hint to reset the backup code when there is no backup key on the device.
        /// </summary>
        /// <returns>true if a backup might be possible</returns>
        public async Task<bool> ShowResetBackupHintDialogWhenNoBackupKeyAsync()
        {
            // When a backup key is present no dialog is shown and true is returned.
            if (await IsBackupKeyOnDeviceAsync().ConfigureAwait(true))
            {
                return true;
            }

            // If there is no backup code on the device, then the user was most likely reinstalled or restored the backup on another device
            var answer = await userInteractionService.DisplayDialogAsync(Translations.SetBackBackupCodeTitle, Translations.SetBackBackupCodeMessage, Translations.Cancel, Translations.ResetBackupCode, Array.Empty<string>()).ConfigureAwait(true);

            // The dialog's result is compared with the translated reset label; any other answer,
            // including cancel, returns false.
            if (answer == Translations.ResetBackupCode)
            {
                // The user client's cached overview is cleared before the method reports that
                // backing up may go ahead.
                UserClient.InvalidateOverviewCache();
                return true;
            }

            return false;
        }

        public async Task EnsureBackupCodeIsThereAsync(INavigationServiceExt navigationService, Func<Task<string>> action)
        {
            // This check is made once and reused after the action has run, so the navigation
            // choice reflects the state before any key reset below.
            var hasValidBackupKey = await IsBackupKeyOnDeviceAsync().ConfigureAwait(true);

            if (!hasValidBackupKey)
            {
                var user = await UserClient.GetCurrentUserAsync().ConfigureAwait(true);

                // The key is reset only when the current system is the user's own; for any other
                // system nothing is regenerated, but navigation still goes through the write-down
                // page.
                if (user.OwnSystemId == appStateService.CurrentSystemId)
                {
                    // The backend is told about the reset before a new system key and backup key
                    // are generated and backed up; both calls assume a current system id is set.
                    await SystemClient.OnSystemKeyResetAsync(appStateService.GetCurrentSystemId()!.Value).ConfigureAwait(true);
                    await systemKeyHandlingService.OverrideSystemAndBackupKeyAsync(appStateService.GetCurrentSystemId()!.Value).ConfigureAwait(true);
                }
            }

            // The action runs whether or not a reset happened, and it supplies the destination; an
            // empty path skips navigation entirely.
            var navigationPath = await action().ConfigureAwait(true);

            if (!navigationPath.IsEmpty())
            {
                if (!hasValidBackupKey)
                {
                    // The intended path is passed as "NextNavigationPath" so the write-down page
                    // can continue there once the code has been shown.
                    await navigationService.NavigateAsync("WriteDownBackupCodePage", new NavigationParameters { { "NextNavigationPath", navigationPath } }).ConfigureAwait(true);
                }
                else
                {
                    await navigationService.NavigateAsync(navigationPath).ConfigureAwait(true);
                }
            }
        }

        public async Task<bool> HandleBackupCodeNeededToProceedAsync()
        {
            var hasValidBackupKey = await IsBackupKeyOnDeviceAsync().ConfigureAwait(true);

            if (!hasValidBackupKey)
            {
                await userInteractionService
                    .DisplayDialogAsync(
                        Translations.BackupNeeded,
                        Translations.BackupCodeNeededToUseFunction,
                        Translations.Ok).ConfigureAwait(true);

                // Here true means the caller must stop, which is the opposite of the reset hint
                // method, where true means it may proceed.
                return true;
            }

            return false;
        }

        private async Task<bool> IsBackupKeyOnDeviceAsync()
        {
            // All three public methods rely on this single check.
            return await backupKeyHandlingService.IsValidBackupKeyOnDeviceAsync().ConfigureAwait(true);
        }
    }
}
