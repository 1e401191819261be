/*
 * Round-trips a request through the AES blob encrypter: one encrypter seals it with a 32-byte key
 * and device data, a second built from a copy of that key opens it, and a third with another
 * random key must fail.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using callerio.biOnyx.Shared.Models.DTO.BlobEncryption.Exceptions;
using callerio.biOnyx.Shared.Models.Encryption;
using callerio.biOnyx.Shared.Models.Encryption.BlobEncrypter;
using Xunit;

namespace callerio.biOnyx.Tests.SharedModels
{
    public class AesBlobEncrypterTests
    {
        [Fact]
        public void BlobDecryptsWithTheSameKeyOnlyAndCarriesAdditionalDataAndDevice()
        {
            var key = RandomNumberGenerator.GetBytes(32);
            var sender = new AesBlobEncrypter(new SimpleAesKeyProvider(key), EncryptionDataProvider.CreateForSharedDocument("4500070107230042"));
            // ToArray gives the receiver its own copy of the key bytes, so decryption rests on
            // equal key values rather than on a shared array.
            var receiver = new AesBlobEncrypter(new SimpleAesKeyProvider(key.ToArray()), EncryptionDataProvider.CreateForSharedDocument("4500070107230042"));
            var stranger = new AesBlobEncrypter(new SimpleAesKeyProvider(RandomNumberGenerator.GetBytes(32)), EncryptionDataProvider.CreateForSharedDocument("4500070107230042"));
            var data = Encoding.UTF8.GetBytes("{\"method\":\"getDeviceInfo\",\"id\":1}");

            var blob = sender.Encrypt(data, new byte[] { 7, 8 });
            var (plain, addData, parameters) = receiver.Decrypt(blob);

            // The plain request bytes must appear nowhere in the blob.
            Assert.False(blob.AsSpan().IndexOf(data) >= 0);
            Assert.Equal(data, plain);
            Assert.Equal(new byte[] { 7, 8 }, addData);
            Assert.Equal("4500070107230042", parameters.DeviceId);
            Assert.Throws<EncKeyNoFoundException>(() => stranger.Decrypt(blob));
        }
    }
}
