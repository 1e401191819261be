using FluentValidation;
using callerio.biOnyx.Shared.Helpers;

namespace callerio.biOnyx.Shared.Models.DTO.Support
{
    /// <summary>
    /// DTO for support public key.
    /// </summary>
    public class SupportKeyDto
    {
        /// <summary>
        /// Support Public key for secure communication. Hex string.
        /// </summary>
        public string PubKey { get; set; }
        /// <summary>
        /// Exponent of public key for secure communication. Hex string.
        /// </summary>
        public string PubKeyExponent { get; set; }

        /// <summary>
        /// Parameterless constructor for JSON
        /// </summary>
        public SupportKeyDto() { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="key"></param>
        /// <param name="exp"></param>
        public SupportKeyDto(string key, string exp)
        {
            PubKey = key;
            PubKeyExponent = exp;
        }


        /// <summary>
        /// Check data.
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            // Only presence is checked; the hex strings are not parsed or checked for length here.
            return !string.IsNullOrEmpty(PubKey) && !string.IsNullOrEmpty(PubKeyExponent);
        }
    }
}
