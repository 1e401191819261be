using callerio.biOnyx.Shared.Models.DTO.BlobEncryption;
using callerio.biOnyx.Shared.Models.DTO.Device;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace callerio.biOnyx.Shared.Models.Encryption
{
    public interface IEncryptionKeyProvider
    {
        /// <summary>
        /// This value chooses whether the keys below are symmetric AES keys or an RSA key pair.
        /// </summary>
        DataKeyType GetDataKeyType();

        /// <summary>
        /// Gets the default encryption key (RSA-Private/AES-Public) 
        /// </summary>
        int GetDefaultEncryptionKey();

        /// <summary>
        /// Gets a symmetric encryption key or the public key depending on the underlaying configuration
        /// </summary>
        /// <param name="keyId">Key ID. <see cref="GetDefaultEncryptionKey()"/></param>
        byte[] GetEncryptionKey(int keyId);

        /// <summary>
        /// Gets a symmetric decryption key or the private key depending on the underlaying configuration
        /// </summary>
        /// <param name="keyId">Key ID. <see cref="GetDefaultEncryptionKey()"/></param>
        byte[] GetDecryptionKey(int keyId);

        /// <summary>
        /// Gets the hash of the key corresponding to the key id.
        /// The <see cref="GetDecryptionKey(int)"/> and <see cref="GetEncryptionKey(int)"/> refer to the same key and thus return
        /// the same hash
        /// </summary>
        byte[] GetEncryptionKeyHash(int keyId);

        /// <summary>
        /// Gets the hash of the key corresponding to the key id as base64 string.
        /// The <see cref="GetDecryptionKey(int)"/> and <see cref="GetEncryptionKey(int)"/> refer to the same key and thus return
        /// the same hash
        /// </summary>
        string GetEncryptionKeyHashBase64(int keyId);

        /// <summary>
        /// These are the key ids accepted by GetEncryptionKey and GetDecryptionKey.
        /// </summary>
        IEnumerable<int> GetAllEncryptionsKey();

        /// <summary>
        /// Initialize the key provider for usage.
        /// Before calling all methods which require the key provider will throw an exception
        /// </summary>
        /// <exception cref="System.Exception">when the call to the key vault failed</exception>
        Task InitKeyProviderAsync();

        /// <summary>
        /// Initialize the key provider for usage.
        /// Before calling all methods which require the key provider will throw an exception
        /// </summary>
        /// <exception cref="System.Exception">when the call to the key vault failed</exception>
        Task InitKeyProviderAsync(System.Guid systemId);

        /// <summary>
        /// Checks whether a systemKey exists for the supplied device, regarding only to system keys not generic device keys
        /// </summary>
        /// <param name="deviceInformation">the device for which to check the user has a key</param>
        /// <exception cref="System.Exception">when the call to the key vault failed</exception>
        Task<bool> HasSystemKeyForDeviceAsync(DeviceInformationDTO deviceInformation);

        /// <summary>
        /// Gets the id of the key corresponding to the supplied hash.
        /// Note that the returned id is only suited for device keys, not system keys
        /// </summary>
        /// <param name="keyHash">the byte representation of the key hash</param>
        /// <returns>id of the key</returns> 
        /// <exception cref="KeyNotFoundException">if no key matching the hash could be found</exception>
        int GetKeyIdForHash(string keyHash);
    }
}
