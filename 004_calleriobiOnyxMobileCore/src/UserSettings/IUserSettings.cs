using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.UserSettings
{
    /// <summary>
    /// Settings of the user kept on the phone under a key (bool, int and string values).
    /// </summary>
    public interface IUserSettings
    {
        /// <summary>
        /// Returns false when the key is not stored; value then holds the type's fallback.
        /// </summary>
        bool TryLoadValue<T>(string key, out T value);

        Task SetValueAsync<T>(string key, T value);

        void RemoveSetting(string key);
    }
}
