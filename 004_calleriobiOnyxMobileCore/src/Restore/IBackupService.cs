/*
 * Platform backup hooks. On iOS a backup key is stored and restored by user or by key, while on
 * Android the app only signals that a system backup is wanted.
 */
using System;

namespace callerio.biOnyx.Mobile.Core.Restore
{
    public interface IBackupService
    {
        void NotifySystemToStoreBackupKeyWhenAllowed(Guid userId);

        bool RestoreBackupKeyIos(Guid userId);
    }

    public interface INativeBackupService
    {
        void IosStoreKeyAndNotifySystemBackupIsWished(string key, string value);

        void AndroidNotifySystemBackupIsWished();

        string IosRestoreBackupKey(string key);
    }
}
