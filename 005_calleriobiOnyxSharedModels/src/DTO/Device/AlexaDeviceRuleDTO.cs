using System;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace callerio.biOnyx.Shared.Models.DTO.Device
{
    /// <summary>
    /// Represents a rule for a device assigned to a transponder
    /// </summary>
    [Serializable]
	[TypewriterEnabled]
	public class AlexaDeviceRuleDTO 
	{
        /// <summary>
        /// The credential this rule is for
        /// </summary>
        /// <example>674e1f32bd45a92c629499297</example>
		public string CredentialHash { get; set; }

        /// <summary>
        /// Create a new rule for a device
        /// </summary>     
        /// <param name="credentialHash">The hash of the credential this rule is for</param>
        public AlexaDeviceRuleDTO(string credentialHash)
		{
			// Stored as given; null or empty is not rejected.
			CredentialHash = credentialHash;
		}
    }
}
