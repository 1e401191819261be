/*
 * Keeps key-value pairs in memory for the life of this instance, with case-sensitive keys and
 * nothing persisted. Set overwrites an existing key, Remove ignores a missing one, and Get returns
 * the fallback without storing it.
 */
using System.Collections.Generic;

namespace callerio.biOnyx.Mobile.Core.SessionStorage
{
    public class SessionStorageService: ISessionStorageService
    {
        private readonly Dictionary<string, object> sessionStorage = new Dictionary<string, object>();

        public bool ContainsKey(string key)
        {
            return sessionStorage.ContainsKey(key);
        }

        public object Get(string key, object fallbackValue)
        {
            return sessionStorage.TryGetValue(key, out var value) ? value : fallbackValue;
        }

        public void Remove(string key)
        {
            sessionStorage.Remove(key);
        }

        public void Set(string key, object value)
        {
            sessionStorage[key] = value;
        }
    }
}
