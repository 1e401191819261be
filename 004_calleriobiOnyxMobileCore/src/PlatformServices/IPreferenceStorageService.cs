/*
 * Key-value preference store. A call such as GetPreference(key, "x") binds to the string overload
 * rather than the generic one, because C# prefers the non-generic method when both match equally
 * well.
 */
namespace callerio.biOnyx.Mobile.Core.PlatformServices
{
    public interface IPreferenceStorageService
    {
        T GetPreference<T>(string key, T defaultValue = default);
        string GetPreference(string key, string defaultValue);
        bool GetPreferenceByValue(string key, bool defaultValue);
        void RemovePreference(string key);
        void SetPreference<T>(string key, T value);
        void SetPreferenceByValue(string key, string value);
        void SetPreferenceByValue(string key, bool value);
    }
}
