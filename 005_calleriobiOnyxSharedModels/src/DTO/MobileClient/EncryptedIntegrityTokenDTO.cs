/*
 * Carries an encrypted integrity token from a mobile client, together with the nonce it was issued
 * for and the nonce's creation time.
 */
using System;
using System.Diagnostics.CodeAnalysis;

#nullable enable

namespace callerio.biOnyx.Shared.Models.DTO.MobileClient
{
    [Serializable]
    [TypewriterEnabled]
    [ExcludeFromCodeCoverage]
    public class EncryptedIntegrityTokenDTO
    {
        public string? Nonce { get; set; }
        public string? IntegrityToken { get; set; }
        public DateTime NonceCreated { get; set; }

        public EncryptedIntegrityTokenDTO() {}

        /// <summary>
        /// The integrityResponse argument is stored in IntegrityToken.
        /// </summary>
        public EncryptedIntegrityTokenDTO(string nonce, string integrityResponse, DateTime nonceCreated)
        {
            Nonce = nonce;
            IntegrityToken = integrityResponse;
            NonceCreated = nonceCreated;
        }
    }
}
