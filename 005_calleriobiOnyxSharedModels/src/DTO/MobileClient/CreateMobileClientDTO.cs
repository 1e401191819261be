/*
 * Carries the data needed to register a mobile client: device id, type, name, a public key and a
 * creation time. Serializers use the empty constructor, and the other constructor sets all five
 * values at once.
 */
using System;
using System.Diagnostics.CodeAnalysis;



namespace callerio.biOnyx.Shared.Models.DTO.MobileClient
{
    [TypewriterEnabled]
    [ExcludeFromCodeCoverage]
    [Serializable]
    public class CreateMobileClientDTO
    {
        public string DeviceId { get; set; }
        public string DeviceTyp { get; set; }
        public string DeviceName { get; set; }
        public string PublicKey { get; set; }
        public DateTime Created { get; set; }

        public CreateMobileClientDTO()
        {
        }

        public CreateMobileClientDTO(string deviceId, string deviceTyp, string deviceName, string publicKey, DateTime created)
        {
            DeviceId = deviceId;
            DeviceTyp = deviceTyp;
            DeviceName = deviceName;
            PublicKey = publicKey;
            Created = created;
        }
    }

	
}
