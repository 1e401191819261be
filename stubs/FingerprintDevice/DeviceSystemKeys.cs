// Stands in for the fingerprint device's key store for end-to-end encryption: the system keys the
// app set with setSystemKey (AES-256-GCM keys by id), which the device's encrypted JSON-RPC channel
// decrypts and encrypts with.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using callerio.biOnyx.Shared.Models.DTO.BlobEncryption;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.Encryption;
using Newtonsoft.Json.Linq;

namespace FingerprintDevice
{
    internal sealed class DeviceSystemKeys : IEncryptionKeyProvider
    {
        private readonly DeviceState state;

        public DeviceSystemKeys(DeviceState state)
        {
            this.state = state;
        }

        /// <summary>
        /// Whether the app has set a system key on the device.
        /// </summary>
        public bool HasKeys => Keys().Any();

        public DataKeyType GetDataKeyType() => DataKeyType.AES;

        /// <summary>
        /// The first key not yet expired (the last one when all are).
        /// </summary>
        public int GetDefaultEncryptionKey()
        {
            var keys = Keys().ToList();
            if (keys.Count == 0)
            {
                throw new KeyNotFoundException("The device holds no system key.");
            }

            foreach (var (id, _, expires) in keys)
            {
                if (expires == null || expires > DateTime.UtcNow)
                {
                    return id;
                }
            }

            return keys[keys.Count - 1].Id;
        }

        public byte[] GetEncryptionKey(int keyId) => Keys().FirstOrDefault(k => k.Id == keyId).Key
                                                     ?? throw new KeyNotFoundException($"The device holds no system key {keyId}.");

        public byte[] GetDecryptionKey(int keyId) => GetEncryptionKey(keyId);

        public byte[] GetEncryptionKeyHash(int keyId) => SHA256.HashData(GetEncryptionKey(keyId));

        public string GetEncryptionKeyHashBase64(int keyId) => Convert.ToBase64String(GetEncryptionKeyHash(keyId));

        public IEnumerable<int> GetAllEncryptionsKey() => Keys().Select(k => k.Id).ToList();

        public Task InitKeyProviderAsync() => Task.CompletedTask;

        public Task InitKeyProviderAsync(Guid systemId) => Task.CompletedTask;

        public Task<bool> HasSystemKeyForDeviceAsync(DeviceInformationDTO deviceInformation) => Task.FromResult(HasKeys);

        public int GetKeyIdForHash(string keyHash)
        {
            foreach (var (id, key, _) in Keys())
            {
                if (string.Equals(Convert.ToBase64String(SHA256.HashData(key)), keyHash, StringComparison.Ordinal))
                {
                    return id;
                }
            }

            throw new KeyNotFoundException("The device holds no system key with this hash.");
        }

        /// <summary>
        /// The keys of the system key document: {"keys":[{"keyId","key" (base64),"expDate"}]}.
        /// </summary>
        private IEnumerable<(int Id, byte[] Key, DateTime? Expires)> Keys()
        {
            JToken document;
            lock (state.Gate)
            {
                document = state.SystemKeyDocument;
            }

            if (document?["keys"] is not JArray keys)
            {
                yield break;
            }

            foreach (JObject key in keys.OfType<JObject>())
            {
                string value = key.Value<string>("key");
                if (value == null)
                {
                    continue;
                }

                DateTime? expires = DateTime.TryParse(key.Value<string>("expDate"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime parsed)
                    ? parsed
                    : null;
                yield return (key.Value<int>("keyId"), Convert.FromBase64String(value), expires);
            }
        }
    }
}
