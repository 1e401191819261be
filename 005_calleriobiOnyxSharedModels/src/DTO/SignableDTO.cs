/*
 * Wraps any object as JSON with a random salt and a signature bound to a system key string and a
 * type tag, and checks such a wrapper later. Creating and checking follow the same steps: derive a
 * key with HKDF from the system key and salt, using the type name as context, hash the JSON with
 * SHA-256, and pass the hash through AesGcmEncrypt. A wrapper is valid only when the recomputed
 * bytes equal the stored signature and the expected type matches.
 */
using callerio.biOnyx.Shared.CryptUtils;
using callerio.biOnyx.Shared.Encryption;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace callerio.biOnyx.Shared.Models.DTO
{
    public class SignableDTO
    {
        public string DtoJson { get; set; }
        public byte[] Salt { get; set; }
        public byte[] Signature { get; set; }
        public SignableDTOEnum Type { get; set; }

        public static SignableDTO CreateSigndDto(object dto, string sysKey, SignableDTOEnum type)
        {
            byte[] salt = GenerateRandomSalt();
            // The info input is the enum name as text, so the same salt and system key produce a
            // different key for each type.
            byte[] key = Hkdf.DeriveKey(Encoding.ASCII.GetBytes(sysKey), salt, Encoding.ASCII.GetBytes($"{type}"));
            byte[] hash = ComputeHash(JsonConvert.SerializeObject(dto));
            byte[] signature = Encoding.ASCII.GetBytes(AesGcmEncrypter.AesGcmEncrypt(hash, Convert.ToBase64String(key), 4096));

            return new SignableDTO
            {
                DtoJson = JsonConvert.SerializeObject(dto),
                Salt = salt,
                Signature = signature,
                Type = type
            };
        }

        public static bool IsSigningValid(SignableDTO signableDto, string sysKey, SignableDTOEnum type)
        {
            var key = Hkdf.DeriveKey(Encoding.ASCII.GetBytes(sysKey), signableDto.Salt,
                Encoding.ASCII.GetBytes($"{type}"));
            var hash = ComputeHash(signableDto.DtoJson);
            var signature = Encoding.ASCII.GetBytes(AesGcmEncrypter.AesGcmEncrypt(hash, Convert.ToBase64String(key), 4096));
            // The key comes from the expected type argument and not from the stored Type, so the
            // stored Type is also compared directly. A null Signature fails without any
            // comparison.
            if (signableDto.Signature == null || !signature.SequenceEqual(signableDto.Signature) || type != signableDto.Type)
            {
                return false;
            }

            return true;
        }

        private static byte[] ComputeHash(string json)
        {
            using var sha256 = SHA256.Create();
            // Returns the ASCII bytes of the hash's Base64 text, so the 32 SHA-256 bytes become 44
            // bytes.
            return Encoding.ASCII.GetBytes(Convert.ToBase64String(sha256.ComputeHash(Encoding.UTF8.GetBytes(json))));
        }

        private static byte[] GenerateRandomSalt()
        {
            // Sixteen bytes from the cryptographic generator, drawn fresh for each signed object.
            byte[] salt = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(salt);
            }

            return salt;
        }
    }
}
