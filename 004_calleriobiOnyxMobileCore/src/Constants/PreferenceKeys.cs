using System;

namespace callerio.biOnyx.Mobile.Core.Constants
{
    /// <summary>
    /// Values are the stored preference names; changing a value orphans what existing installs have
    /// already saved under the old name.
    /// </summary>
    public static class PreferenceKeys
    {
        /// <summary>
        /// DateTime of the last time the app was put in the background
        /// </summary>
        public const string AppPutInBackgroundTime = "AppPutInBackgroundTime";

        /// <summary>
        /// DateTime of the last time the app backed up approved persons
        /// </summary>
        public const string LastBackupTime = "LastBackupTime";

        /// <summary>
        /// The stored name differs from the constant name and must stay as it is to keep existing
        /// settings readable.
        /// </summary>
        public const string SecurityLoginAllowedByUser = "IsBiometricEnabled";

        /// <summary>
        /// True, when the automatic backup of approved persons is activated.
        /// </summary>
        public const string BackupIsActivated = "BackupIsActivated";

        /// <summary>
        /// DateTime of the last time the app sent the device to sleep
        /// </summary>
        public const string WentToSleepBefore = "WentToSleepBefore";

        public const string IsSupportActionNeededBool = "IsSupportActionNeededBool";

        public const string CollectAppLogsUntil = "CollectAppLogsUntil";

        /// <summary>
        /// True, when the option (setting) to allow automatic updates of rulesets for the device is activated.
        /// </summary>
        public const string AutoUpdateDeviceRuleSet = "AutoUpdateDeviceRuleSet";

        /// <summary>
        /// Private so callers use GetBackupKey, which appends the user id.
        /// </summary>
        private const string BackupKey = "BackupKey";

        /// <summary>
        /// Private so callers use GetSystemHashesWrittenKey, which appends the system id.
        /// </summary>
        private const string SystemHashesWritten = "HashesWritten";

        /// <summary>
        /// Key to retrieve the known (Serial number of) BLE devices
        /// </summary>
        public const string KnownConnectedDevicesLm = "LocalModeKnownConnectedDevices";

        public const string DefaultDeviceLm = "LocalModeDefaultDevice";

        /// <summary>
        /// Gets if the Field Test mode got activated by the user. Once this is done, it stays activated
        /// </summary>
        public const string FieldTestModeActivatedBool = "FieldTestModeActivated";

        /// <summary>
        /// Gets the key for the backup creation time of the given user
        /// </summary>
        /// <param name="userId">The id of the user, an entries will be returned for</param>
        /// <returns>The key used to address the preference</returns>
        public static string GetBackupKey(Guid userId)
        {
            // Guid.ToString uses the hyphenated "D" format, so each user gets a separate key with
            // no separator between prefix and id.
            return BackupKey + userId.ToString();
        }

        /// <summary>
        /// Returns the key for the preference containing the information if the last hash numbers were written to the callerio device.
        /// </summary>
        /// <param name="systemId">The system id the entries will be returned for.</param>
        /// <returns>The key used to access the preference</returns>
        public static string GetSystemHashesWrittenKey(Guid systemId)
        {
            // One key per system, so the written state of one system never affects another.
            return SystemHashesWritten + systemId.ToString();
        }
    }
}
