/*
 * Statuses for creating or loading a system key. Several members are aliases that share another
 * member's value, and SaveFailed is fixed at 7.
 */
namespace callerio.biOnyx.Mobile.Core.Security.SystemKey
{
    public enum SysKeyCreatedStatus
    {
        Created,
        Added,
        AlreadyOnDevice,
        BackupKeysFromCloud,
        MissingBackupKey,
        NoCloudBackup,
        /// <summary>
        /// Failed, MissingBackupKey and HasNoMatchingBackupKey all equal 4, so a value cannot tell
        /// them apart, and a switch cannot list two of them as separate cases.
        /// </summary>
        Failed = MissingBackupKey,
        SaveFailed = 7,
        CreatedOnCloud = Created,
        LoadedFromCloud = BackupKeysFromCloud,
        HasNoMatchingBackupKey = MissingBackupKey,
    }
}
