/*
 * View model for a page that turns off cloud backup for the current system. Deactivating clears
 * the backup preferences, gets the system key, makes a final cloud backup call with that key, and
 * then opens the backup-code page. Cancelling goes back to the dashboard. Both commands are
 * wrapped by the base class's LoadingCommand.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Restore;
using callerio.biOnyx.Mobile.Core.Security.SystemKey;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;

namespace callerio.biOnyx.Mobile.Views.Restore
{
    public class DeactivateBackupPageViewModel : PageViewModel
    {
        private readonly IAppStateService appStateService;
        private readonly ISystemKeyHandlingService systemKeyHandlingService;
        private readonly IPreferenceStorageService preferenceStorageService;
        private readonly IBackupKeyHandlingService backupKeyHandlingService;

        public DeactivateBackupPageViewModel(IBaseServices baseServices,
            IAppStateService appStateService,
            ISystemKeyHandlingService systemKeyHandlingService,
            IPreferenceStorageService preferenceStorageService,
            IBackupKeyHandlingService backupKeyHandlingService) : base(baseServices)
        {
            // A null service fails construction straight away with ArgumentNullException;
            // baseServices goes to the base class unchecked here.
            this.systemKeyHandlingService = systemKeyHandlingService ?? throw new ArgumentNullException(nameof(systemKeyHandlingService));
            this.preferenceStorageService = preferenceStorageService ?? throw new ArgumentNullException(nameof(preferenceStorageService));
            this.backupKeyHandlingService = backupKeyHandlingService ?? throw new ArgumentNullException(nameof(backupKeyHandlingService));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
        }

        /// <summary>
        /// The expression-bodied getter calls LoadingCommand again on every read.
        /// </summary>
        public ICommand DeactivateCommand => LoadingCommand(OnDeactivateAsync);

        public ICommand CancelCommand => LoadingCommand(OnCancelAsync);

        private async Task OnCancelAsync()
        {
            await NavigationService.NavigateAsync("/DashboardMainPage");
        }

        private async Task OnDeactivateAsync()
        {
            // The preferences change before the awaited calls, so if the key fetch or backup
            // throws, the flag stays false and the last backup time stays removed.
            preferenceStorageService.SetPreference("BackupIsActivated", false);

            preferenceStorageService.RemovePreference("LastBackupTime");

            // The same CurrentSystemId value is read for both the key lookup and the backup call.
            var systemKey = await systemKeyHandlingService.GetSystemKeyAsync(appStateService.CurrentSystemId.Value);

            await backupKeyHandlingService.DoCloudBackupAsync(systemKey, appStateService.CurrentSystemId.Value, true);

            // Navigation runs only after the backup call completes without throwing.
            await NavigationService.NavigateAsync("WriteDownBackupCodePage");
        }
    }
}
