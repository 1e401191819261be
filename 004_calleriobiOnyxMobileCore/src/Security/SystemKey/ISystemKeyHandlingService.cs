using System;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Security.SystemKey
{
    /// <summary>
    /// Keeps the system key per system id on the device, with a cloud copy as backup so it can be
    /// restored.
    /// </summary>
    public interface ISystemKeyHandlingService
    {
        /// <summary>
        /// Creates and saves a new SysKey to the device (override, if there is already one) and cloud (creates a backup)
        /// </summary>
        /// <returns>The status if the sysKey already existed or was created real newly</returns>
        Task<SysKeyCreatedStatus> CreateAndSaveSystemKeyAsync(Guid systemId);

        /// <summary>
        /// Tries to load a system key from the cloud (as a backup) and store it on the device
        /// </summary>
        /// <returns>The status if the sysKey already existed or was loaded from the cloud</returns>
        Task<SysKeyCreatedStatus> LoadSystemKeyFromCloudAsync(Guid systemId);

        /// <summary>
        /// Gets the system key for the wanted system
        /// </summary>
        Task<SysKey> GetSystemKeyAsync(Guid systemId);

        /// <summary>
        /// Saves a sysKey to the devices local secure storage
        /// </summary>
        Task SaveSysKeyToSecureStorageAsync(SysKey sysKey, Guid systemId);

        /// <summary>
        /// Saves a sysKey to the devices local secure storage AND to the cloud as a backup
        /// </summary>
        Task SaveSysKeyToStorageAndCloudAsync(SysKey sysKey, Guid systemId);

        /// <summary>
        /// Used if the SysKey could not be read (due to maybe migration issues) and the user
        /// decided to override it (actually a new SysKey will be created, valid from now on)
        /// </summary>
        Task<SysKey> OverrideSystemAndBackupKeyAsync(Guid systemId);

        /// <summary>
        /// Tests if the system has a key (on the device)
        /// </summary>
        Task<bool> HasSystemKeyAsync(Guid systemId);

        /// <summary>
        /// Removes all system keys from secure storage.
        /// Only the main sys key, the secondary and the secret sys key must have been removed successfully.
        /// </summary>
        bool RemoveSystemKeys(Guid systemId);
    }
}
