/*
 * Secure key-value storage with async get and set and a synchronous remove that returns a bool.
 */
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.PlatformServices
{
    public interface ISecureStorageService
    {
        Task<string> GetAsync(string key);
        Task SetAsync(string key, string value);
        bool Remove(string key);
    }
}
