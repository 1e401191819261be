/*
 * Key-value storage of untyped objects under string keys; callers must cast what Get returns, and
 * Get takes a fallback value.
 */
namespace callerio.biOnyx.Mobile.Core.SessionStorage
{
    public interface ISessionStorageService
    {
        bool ContainsKey(string key);

        void Remove(string key);

        object Get(string key, object fallbackValue);

        void Set(string key, object value);
    }
}
