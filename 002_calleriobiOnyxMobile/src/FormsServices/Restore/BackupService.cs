/*
 * Hands the user's backup key to the platform's backup mechanism and brings it back on iOS. Before
 * anything is stored, the "BackupIsActivated" preference is checked, and it is treated as on when
 * unset. Android only receives a notice that a backup is wanted. iOS receives the preference key
 * name and its current value, and any other platform throws. RestoreBackupKeyIos copies a key
 * found in the iOS native store back into preferences, and on other platforms it only reports
 * whether preferences already hold a key.
 */
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Restore;
using System;
using CoreConstants = callerio.biOnyx.Mobile.Core.Constants;

namespace callerio.biOnyx.Mobile.FormsServices.Restore
{
    public class BackupService : IBackupService
    {
        private readonly INativeBackupService nativeBackupService;
        private readonly IRuntimePlatform runtimePlatform;
        private readonly IPreferenceStorageService preferenceStorageService;

        public BackupService(IPreferenceStorageService preferenceStorageService, INativeBackupService nativeBackupService, IRuntimePlatform runtimePlatform)
        {
            this.preferenceStorageService = preferenceStorageService ?? throw new ArgumentNullException(nameof(preferenceStorageService));
            this.nativeBackupService = nativeBackupService ?? throw new ArgumentNullException(nameof(nativeBackupService));
            this.runtimePlatform = runtimePlatform ?? throw new ArgumentNullException(nameof(runtimePlatform));
        }


        public void NotifySystemToStoreBackupKeyWhenAllowed(Guid userId)
        {
            // backup is deactivated -> do not store backup key
            if (!preferenceStorageService.GetPreference<bool>("BackupIsActivated", true))
                return;

            // Platform names are matched ordinally, so the exact casing "Android" or "iOS" is
            // required.
            if (runtimePlatform.Platform.Equals("Android", StringComparison.Ordinal))
            {
                nativeBackupService.AndroidNotifySystemBackupIsWished();
            }
            else if (runtimePlatform.Platform.Equals("iOS", StringComparison.Ordinal))
            {
                var prefBackupKey = preferenceStorageService.GetPreference(CoreConstants.PreferenceKeys.GetBackupKey(userId), string.Empty);
                // The preference key name doubles as the native storage key, so
                // RestoreBackupKeyIos can look the value up under the same name.
                nativeBackupService.IosStoreKeyAndNotifySystemBackupIsWished(CoreConstants.PreferenceKeys.GetBackupKey(userId), prefBackupKey);
            }
            else
            {
                throw new PlatformNotSupportedException();
            }
        }

        public bool RestoreBackupKeyIos(Guid userId)
        {
            if (runtimePlatform.Platform.Equals("iOS", StringComparison.Ordinal))
            {
                var backupKey = nativeBackupService.IosRestoreBackupKey(CoreConstants.PreferenceKeys.GetBackupKey(userId));
                // An empty native result leaves the existing preference untouched instead of
                // clearing it.
                if (!string.IsNullOrEmpty(backupKey))
                {
                    preferenceStorageService.SetPreferenceByValue(CoreConstants.PreferenceKeys.GetBackupKey(userId), backupKey);
                }
                return !string.IsNullOrEmpty(backupKey);
            }
            // Off iOS nothing is restored; the result only reports whether a key already exists
            // locally.
            var prefBackupKey = preferenceStorageService.GetPreference(CoreConstants.PreferenceKeys.GetBackupKey(userId), string.Empty);
            return !string.IsNullOrEmpty(prefBackupKey);
        }
    }
}
