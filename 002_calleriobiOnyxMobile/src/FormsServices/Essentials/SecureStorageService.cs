/*
 * Forwards get, set and remove calls to Xamarin.Essentials SecureStorage, which keeps values in
 * the platform's protected key store.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using Xamarin.Essentials;

namespace callerio.biOnyx.Mobile.FormsServices.Essentials
{
    /// <inheritdoc cref="ISecureStorageService" />
    /// <summary>
    /// Xamarin.Essentials.SecureStorage implementation of the Secure Storage Service.
    /// </summary>
    public class SecureStorageService : ISecureStorageService
    {
        /// <inheritdoc cref="ISecureStorageService.GetAsync" />
        public async Task<string?> GetAsync(string key)
        {
            // Yields null when nothing is stored under the key.
            return await SecureStorage.GetAsync(key).ConfigureAwait(true);
        }

        /// <inheritdoc cref="ISecureStorageService.Remove" />
        public bool Remove(string key)
        {
            // Returns whether an entry was actually removed.
            return SecureStorage.Remove(key);
        }

        /// <inheritdoc cref="ISecureStorageService.SetAsync" />
        public async Task SetAsync(string key, string value)
        {
            await SecureStorage.SetAsync(key, value).ConfigureAwait(true);
        }
    }
}
