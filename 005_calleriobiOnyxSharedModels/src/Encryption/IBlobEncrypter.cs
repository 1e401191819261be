using System.Threading.Tasks;
using callerio.biOnyx.Shared.Models.DTO.BlobEncryption;

namespace callerio.biOnyx.Shared.Models.Encryption
{
    /// <summary>
    /// Encrypts and decrypts a blob with one key (AES or RSA) and tells which key it encrypts with,
    /// so a data key table can name the key of each entry.
    /// </summary>
    public interface IBlobEncrypter
    {
        byte[] EncryptBlob(byte[] data);

        byte[] DecryptBlob(byte[] data);

        Task<byte[]> DecryptBlobAsync(byte[] data);

        /// <summary>
        /// Base64 of the hash of the key the blobs are encrypted with.
        /// </summary>
        string GetEncryptingKeyHash();

        DataKeyType GetEncryptingKeyType();
    }
}
