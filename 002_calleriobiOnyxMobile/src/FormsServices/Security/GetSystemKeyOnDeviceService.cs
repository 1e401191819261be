/*
 * Reads one system's key set from secure storage, where it is kept as JSON under "SysKey" followed
 * by the system's Guid. A missing or empty entry returns a new SysKey instead of null, so callers
 * can inspect its keys without a null check.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Security.SystemKey;

namespace callerio.biOnyx.Mobile.FormsServices.Security
{
    public class GetSystemKeyOnDeviceService : IGetSystemKeyOnDeviceService
    {
        private readonly ISecureStorageService secureStorageService;

        public GetSystemKeyOnDeviceService(ISecureStorageService secureStorageService)
        {
            this.secureStorageService = secureStorageService;
        }

        public async Task<SysKey> GetSystemKeyAsync(Guid systemId)
        {
            var serializedSysKey = await secureStorageService.GetAsync(GetSysPreferenceKey(systemId)).ConfigureAwait(false);
            if (string.IsNullOrEmpty(serializedSysKey))
            {
                return new SysKey();
            }

            var deserializeSysKey = JsonSerializer.Deserialize<SysKey>(serializedSysKey);

            return deserializeSysKey;
        }

        public string GetSysPreferenceKey(Guid systemId)
        {
            // The Guid uses its default string form, so each system gets its own storage entry.
            return "SysKey" + systemId;
        }
    }
}
