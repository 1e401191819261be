// Part of the Xamarin.Essentials stand-in: the app's data folder on this machine
// (<user data folder>/<package name>) and a small JSON key-value file kept there, used by
// Preferences and SecureStorage.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Holds values as plain JSON in one file under the app data folder, read on first use and
    /// rewritten whole on each change, with only file permissions guarding the private file;
    /// Xamarin.Essentials' SecureStorage instead encrypts values with the platform key store.
    /// </summary>
    internal sealed class FileStorage
    {
        private readonly object gate = new object();
        private readonly string path;
        private readonly bool privateFile;
        private Dictionary<string, JsonElement> values;

        public FileStorage(string fileName, bool privateFile)
        {
            path = Path.Combine(AppDataDirectory, fileName);
            this.privateFile = privateFile;
        }

        public static string AppDataDirectory
            => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), AppInfo.PackageName);

        public bool TryGet(string key, out JsonElement value)
        {
            lock (gate)
            {
                return Load().TryGetValue(key, out value);
            }
        }

        public bool ContainsKey(string key)
        {
            lock (gate)
            {
                return Load().ContainsKey(key);
            }
        }

        public void Set<T>(string key, T value)
        {
            lock (gate)
            {
                Load()[key] = JsonSerializer.SerializeToElement(value);
                Save();
            }
        }

        public bool Remove(string key)
        {
            lock (gate)
            {
                bool removed = Load().Remove(key);
                if (removed)
                {
                    Save();
                }

                return removed;
            }
        }

        private Dictionary<string, JsonElement> Load()
        {
            if (values == null)
            {
                values = File.Exists(path)
                    ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path)) ?? new Dictionary<string, JsonElement>()
                    : new Dictionary<string, JsonElement>();
            }

            return values;
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string temporary = path + ".tmp";
            File.WriteAllText(temporary, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
            if (privateFile && !OperatingSystem.IsWindows())
            {
                // Only the user may read it, as only the app may read the phone's secure storage.
                File.SetUnixFileMode(temporary, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            }

            File.Move(temporary, path, true);
        }
    }
}
