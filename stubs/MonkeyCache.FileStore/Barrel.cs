// Stands in for MonkeyCache.FileStore's Barrel (a cache kept in files): each entry is one JSON file
// (key, expiry, contents) in <user data folder>/<ApplicationId>/MonkeyCacheFS, so entries outlive
// the process.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace MonkeyCache.FileStore
{
    public class Barrel : IBarrel
    {
        private static readonly object CurrentGate = new object();
        private static Barrel current;

        private readonly object gate = new object();
        private readonly string basePath;

        private Barrel(string cacheDirectory)
        {
            basePath = cacheDirectory;
            Directory.CreateDirectory(basePath);
        }

        /// <summary>
        /// Names the app's cache folder; set it before Current is first used.
        /// </summary>
        public static string ApplicationId { get; set; } = string.Empty;

        /// <summary>
        /// The barrel of the app's cache folder.
        /// </summary>
        public static IBarrel Current
        {
            get
            {
                lock (CurrentGate)
                {
                    if (current == null)
                    {
                        if (string.IsNullOrWhiteSpace(ApplicationId))
                        {
                            throw new InvalidOperationException("Barrel.ApplicationId must be set before Barrel.Current is used.");
                        }

                        string dataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
                        current = new Barrel(Path.Combine(dataFolder, ApplicationId, "MonkeyCacheFS"));
                    }

                    return current;
                }
            }
        }

        /// <summary>
        /// A barrel kept in the given folder.
        /// </summary>
        public static IBarrel Create(string cacheDirectory) => new Barrel(cacheDirectory);

        /// <inheritdoc />
        public void Add<T>(string key, T data, TimeSpan expireIn)
        {
            var entry = new Entry
            {
                Key = key,
                ExpirationDate = DateTime.UtcNow.Add(expireIn),
                Contents = JsonConvert.SerializeObject(data),
            };
            string json = JsonConvert.SerializeObject(entry);
            lock (gate)
            {
                File.WriteAllText(PathOf(key), json);
            }
        }

        /// <inheritdoc />
        public T Get<T>(string key)
        {
            Entry entry = Read(key);
            return entry == null || entry.Contents == null ? default : JsonConvert.DeserializeObject<T>(entry.Contents);
        }

        /// <inheritdoc />
        public bool Exists(string key) => Read(key) != null;

        /// <inheritdoc />
        public bool IsExpired(string key)
        {
            Entry entry = Read(key);
            return entry == null || entry.ExpirationDate < DateTime.UtcNow;
        }

        /// <inheritdoc />
        public void Empty(params string[] key)
        {
            lock (gate)
            {
                foreach (string k in key ?? Array.Empty<string>())
                {
                    string path = PathOf(k);
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                }
            }
        }

        /// <inheritdoc />
        public void EmptyAll()
        {
            lock (gate)
            {
                foreach (string path in Directory.GetFiles(basePath, "*.json"))
                {
                    File.Delete(path);
                }
            }
        }

        private Entry Read(string key)
        {
            string path = PathOf(key);
            string json;
            lock (gate)
            {
                if (!File.Exists(path))
                {
                    return null;
                }

                json = File.ReadAllText(path);
            }

            Entry entry = JsonConvert.DeserializeObject<Entry>(json);
            // Keys are stored by their hash; the stored key tells a hash clash from a hit.
            return entry != null && entry.Key == key ? entry : null;
        }

        private string PathOf(string key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            return Path.Combine(basePath, Convert.ToHexString(hash) + ".json");
        }

        private class Entry
        {
            public string Key { get; set; }

            public DateTime ExpirationDate { get; set; }

            public string Contents { get; set; }
        }
    }
}
