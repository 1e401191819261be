/*
 * Holds a nonce issued for one mobile device, together with when it was created. It has a
 * parameterless constructor and a constructor that sets all three values.
 */
using System;
using System.Diagnostics.CodeAnalysis;

#nullable enable

namespace callerio.biOnyx.Shared.Models.DTO.MobileClient
{
    [Serializable]
    [TypewriterEnabled]
    [ExcludeFromCodeCoverage]
    public class CreateNonceForMobileClientDTO
    {
        public string? DeviceId { get; set; }
        public string? Nonce { get; set; }
        public DateTime Created { get; set; }

        /// <summary>
        /// The empty constructor leaves Created at its default value, which
        /// NonceForMobileClientDTOValidator rejects.
        /// </summary>
        public CreateNonceForMobileClientDTO() { }

        public CreateNonceForMobileClientDTO(string deviceId, string nonce, DateTime created)
        {
            DeviceId = deviceId;
            Nonce = nonce;
            Created = created;
        }
    }
}
