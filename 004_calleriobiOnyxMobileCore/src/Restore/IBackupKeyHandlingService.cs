using System.Collections.Generic;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.LocalMode.DataModel;
using callerio.biOnyx.Mobile.Core.Security.SystemKey;
using callerio.biOnyx.Shared.Models.DTO.User;

namespace callerio.biOnyx.Mobile.Core.Restore
{
    /// <summary>
    /// Backup keys are handled as lists of strings, per user id, both locally and in the cloud.
    /// </summary>
    public interface IBackupKeyHandlingService
    {
        /// <summary>
        ///     Generates a new backup key
        /// </summary>
        List<string> CreateAndSaveBackupKey(System.Guid userId);
        /// <summary>
        ///     Generates a new backup key and validate it against the cloud
        /// </summary>
        Task<List<string>> CreateAndSaveBackupKeyAsync();
        /// <summary>
        ///     Decrypts the key backup from the cloud with the provided backup keys
        /// </summary>
        SysKey DecryptBackupKeys(UserKeyBackupDTO result, List<string> backupKeys);
        /// <summary>
        ///     Returns the backup key from the cloud (if the user is signed into the cloud)
        /// </summary>
        Task<UserKeyBackupDTO> FetchKeyBackupFromCloudAsync(UserDTO currentUser = null);
        /// <summary>
        /// Reads only from local storage, with no fallback to the cloud.
        /// </summary>
        List<string> GetBackupKeyFromLocalStorage(System.Guid userId);
        /// <summary>
        ///     Gets the backup key from the local device storage, or, if not present, from the cloud (if the user is signed into
        ///     the cloud)
        /// </summary>
        Task<List<string>> GetBackupKeyAsync(UserDTO currentUser = null);
        /// <summary>
        /// Creates and stores a key when none is stored for the user.
        /// </summary>
        List<string> GetBackupKeyOrSetWhenEmpty(System.Guid userId);
        /// <summary>
        ///     Returns the first matching backup key for the cloud
        /// </summary>
        string GetMatchingBackupKey(List<string> backupKeys, UserKeyBackupDTO keyBackup);
        /// <summary>
        /// The bool counterpart of GetMatchingBackupKey.
        /// </summary>
        bool HasMatchingBackupKey(List<string> backupKeys, UserKeyBackupDTO keyBackup);
        /// <summary>
        ///     Returns true if the backup key is valid for the cloud, or if no backup key or cloud backup is present
        /// </summary>
        Task<bool> IsValidBackupKeyOnDeviceAsync(UserDTO currentUser = null);
        /// <summary>
        /// Stores the key under the given user id.
        /// </summary>
        void SetBackupKey(System.Guid userId, string backupKey);
        /// <summary>
        /// The async variant takes no user id.
        /// </summary>
        Task SetBackupKeyAsync(string backupKey);
        Task StoreKeyBackupInCloudAsync(SysKey systemKey, System.Guid systemId, List<string> backupKey);
        /// <summary>
        /// The force flag defaults to false.
        /// </summary>
        Task DoCloudBackupAsync(SysKey systemKey, System.Guid systemId, bool force = false);
        /// <summary>
        /// Uses the backup key when storing the backup in the cloud.
        /// </summary>
        Task DoCloudBackupWithBackupKeyAsync(SysKey systemKey, System.Guid systemId);
        Task WriteKeyHashesToBackendAsync(SysKey systemKey, System.Guid systemId);
        /// <summary>
        /// The initial write of key hashes, separate from the later WriteKeyHashesToBackendAsync.
        /// </summary>
        Task InitialWriteKeyHashesToBackendAsync(SysKey systemKey, System.Guid systemId);
        /// <summary>
        ///     Creates a new recovery token
        /// </summary>
        Task<Token> CreateRecoveryTokenAsync(System.Threading.CancellationToken cancellationToken);

        /// <summary>
        ///     Determines if a previously created recovery token exists.
        /// </summary>
        /// <returns>True if recovery token exists, false otherwise.</returns>
        Task<bool> RecoveryTokenExistsAsync(System.Threading.CancellationToken cancellationToken);
    }
}
