/*
 * Creates, restores, stores and backs up each system's set of symmetric keys. The keys are kept in
 * secure storage as JSON under the per-system name supplied by the system key lookup service. The
 * backup key handling service copies them to a cloud backup and reports their hashes to the
 * backend. Creation tries the cloud first: a backup that does not match the device's backup key
 * stops the process, and a usable backup is restored to the device. Otherwise any missing key
 * slots are filled with new AES keys, then saved and backed up. The override path discards
 * existing keys and builds a complete new set.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Restore;
using callerio.biOnyx.Mobile.Core.Security.SystemKey;
using Microsoft.Extensions.Logging;

namespace callerio.biOnyx.Mobile.FormsServices.Security
{
    public class SystemKeyHandlingService : ISystemKeyHandlingService
    {
        /// <summary>
        /// Expiry dates have millisecond precision and no time zone marker, and GenerateExpDate
        /// writes them in local time.
        /// </summary>
        public static readonly string dateStringFormat = "yyyy-MM-ddTHH:mm:ss.fff";

        private readonly ISecureStorageService secureStorageService;

        private readonly IAppStateService appStateService;

        private readonly IGetSystemKeyOnDeviceService getSystemKeyOnDeviceService;

        private readonly IBackupKeyHandlingService backupKeyHandlingService;

        public SystemKeyHandlingService(
            ISecureStorageService secureStorageService,
            IBackupKeyHandlingService backupKeyHandlingService,
            IAppStateService appStateService,
            IGetSystemKeyOnDeviceService getSystemKeyOnDeviceService,
            ILogger<SystemKeyHandlingService> logger)
        {
            this.secureStorageService = secureStorageService ?? throw new ArgumentNullException(nameof(secureStorageService));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.getSystemKeyOnDeviceService = getSystemKeyOnDeviceService ?? throw new ArgumentNullException(nameof(getSystemKeyOnDeviceService));
            this.backupKeyHandlingService = backupKeyHandlingService ?? throw new ArgumentNullException(nameof(backupKeyHandlingService));
        }

        public async Task<SysKey> OverrideSystemAndBackupKeyAsync(Guid systemId)
        {
            // Starting from an empty SysKey means every slot from 0 to DesiredLength minus one is
            // newly generated, and saving it replaces any keys already stored for the system.
            var systemKey = new SysKey();

            for (int i = systemKey.Keys.Count; i < systemKey.DesiredLength; i++)
            {
                systemKey.Keys.Add(CreateSystemKeyDetail(i));
            }

            // The keys are stored on the device first, then backed up to the cloud, then their
            // hashes are sent to the backend.
            await SaveSysKeyToSecureStorageAsync(systemKey, systemId).ConfigureAwait(false);
            await backupKeyHandlingService.DoCloudBackupAsync(systemKey, systemId, true).ConfigureAwait(false);
            await backupKeyHandlingService.WriteKeyHashesToBackendAsync(systemKey, systemId).ConfigureAwait(false);

            return systemKey;
        }
        
        
        public async Task<SysKeyCreatedStatus> CreateAndSaveSystemKeyAsync(Guid systemId)
        {
            // The result of the cloud step decides whether local keys are generated at all.
            var systemKeyCreatedStatus = await LoadSystemKeyFromCloudAsync(systemId).ConfigureAwait(true);

            if (systemKeyCreatedStatus == SysKeyCreatedStatus.HasNoMatchingBackupKey)
            {
                return systemKeyCreatedStatus;
            }

            // A mismatch has already returned, so this branch covers every status other than a
            // successful cloud restore.
            if (systemKeyCreatedStatus != SysKeyCreatedStatus.LoadedFromCloud)
            {
                var sysKey = await GetSystemKeyAsync(systemId).ConfigureAwait(false);

                // Existing keys are kept and only missing slots are added; for example, with one
                // stored key and a DesiredLength of 3, slots 1 and 2 are created.
                for (int i = sysKey.Keys.Count; i < sysKey.DesiredLength; i++)
                {
                    sysKey.Keys.Add(CreateSystemKeyDetail(i));
                }

                if (systemKeyCreatedStatus != SysKeyCreatedStatus.LoadedFromCloud)
                {
                    await SaveSysKeyToSecureStorageAsync(sysKey, systemId).ConfigureAwait(false);
                }

                // The backup and the hash upload run even when no slot was added.
                await backupKeyHandlingService.DoCloudBackupAsync(sysKey, systemId).ConfigureAwait(true);
                await backupKeyHandlingService.WriteKeyHashesToBackendAsync(sysKey, systemId).ConfigureAwait(true);
            }

            return systemKeyCreatedStatus;
        }

        public async Task<SysKeyCreatedStatus> LoadSystemKeyFromCloudAsync(Guid systemId)
        {
            // The device's backup keys are needed both to check the cloud backup against and to
            // decrypt it.
            var backupKeys = await backupKeyHandlingService.GetBackupKeyAsync().ConfigureAwait(true);

            var backup = await backupKeyHandlingService.FetchKeyBackupFromCloudAsync().ConfigureAwait(false);

            // A cloud backup that the device's backup keys do not match returns before any device
            // keys are read or written.
            if (backup is not null && !backupKeyHandlingService.HasMatchingBackupKey(backupKeys, backup))
            {
                return SysKeyCreatedStatus.HasNoMatchingBackupKey;
            }

            if (backup is null)
            {
                var sysKeyOnDevice = await GetSystemKeyAsync(systemId).ConfigureAwait(false);

                // With no cloud backup, device keys are uploaded only when backup keys also exist;
                // otherwise control falls through to the final return and the caller generates and
                // backs up keys.
                if (sysKeyOnDevice.Keys.Count > 0)
                {
                    // there is no backup in the cloud, but the syskey is saved on the device, back it up
                    if (backupKeys?.Count > 0)
                    {
                        await backupKeyHandlingService.DoCloudBackupAsync(sysKeyOnDevice, systemId).ConfigureAwait(true);

                        return SysKeyCreatedStatus.CreatedOnCloud;
                    }
                }
            }
            else
            {
                // The cloud backup is decrypted with the device's backup keys.
                var systemKeysCloud = backupKeyHandlingService.DecryptBackupKeys(backup, backupKeys);

                if (systemKeysCloud.Keys.Count > 0)
                {
                    await SaveSysKeyToSecureStorageAsync(systemKeysCloud, systemId).ConfigureAwait(false);
                    await backupKeyHandlingService.InitialWriteKeyHashesToBackendAsync(systemKeysCloud, systemId).ConfigureAwait(true);
                    // The timestamp is set after saving, because saving resets LastKeyBackup to
                    // DateTime.MinValue.
                    appStateService.LastKeyBackup = DateTime.UtcNow;

                    return SysKeyCreatedStatus.LoadedFromCloud;
                }
            }

            // This is also reached when the cloud backup decrypts to no keys, so the caller then
            // fills and backs up slots locally.
            return SysKeyCreatedStatus.CreatedOnCloud;
        }

        public async Task SaveSysKeyToStorageAndCloudAsync(SysKey sysKey, Guid systemId)
        {
            // The keys are saved locally first, then backed up with the backup key.
            await SaveSysKeyToSecureStorageAsync(sysKey, systemId).ConfigureAwait(true);
            await backupKeyHandlingService.DoCloudBackupWithBackupKeyAsync(sysKey, systemId).ConfigureAwait(true);
        }

        public async Task SaveSysKeyToSecureStorageAsync(SysKey sysKey, Guid systemId)
        {
            // Every local save resets LastKeyBackup to DateTime.MinValue; a path that has just
            // restored from the cloud sets it again afterwards.
            appStateService.LastKeyBackup = DateTime.MinValue;
            await secureStorageService.SetAsync(getSystemKeyOnDeviceService.GetSysPreferenceKey(systemId), JsonSerializer.Serialize(sysKey)).ConfigureAwait(false);
        }

        public async Task<SysKey> GetSystemKeyAsync(Guid systemId)
        {
            return await getSystemKeyOnDeviceService.GetSystemKeyAsync(systemId).ConfigureAwait(true);
        }

        public async Task<bool> HasSystemKeyAsync(Guid systemId)
        {
            // Any non-empty entry counts as present; the stored JSON is not parsed.
            return !string.IsNullOrEmpty(await secureStorageService.GetAsync(getSystemKeyOnDeviceService.GetSysPreferenceKey(systemId)).ConfigureAwait(false));
        }

        public bool RemoveSystemKeys(Guid systemId)
        {
            // The storage service's result is returned unchanged.
            return secureStorageService.Remove(getSystemKeyOnDeviceService.GetSysPreferenceKey(systemId));
        }

        private SysKeyDetail CreateSystemKeyDetail(int count)
        {
            // The slot index serves both as the key's position and as its expiry multiplier.
            return new SysKeyDetail(count, GenerateKey(), GenerateExpDate(count));
        }

        private string GenerateKey()
        {
            using var aes = Aes.Create();
            // Aes.Create generates a random key, 256 bits by default in .NET, which is 32 bytes or
            // 44 Base64 characters.
            return Convert.ToBase64String(aes.Key);
        }

        private string GenerateExpDate(int count)
        {
            var tmpDate = DateTime.Now;
            // Each slot expires six months later than the one before it: slot 0 expires in 6
            // months and slot 2 in 18 months from local now.
            tmpDate = tmpDate.AddMonths((count + 1) * 6);
            return tmpDate.ToString(dateStringFormat);
        }
    }
}
