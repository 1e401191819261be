/*
 * Describes one HTTP call to execute: its method, target URL, optional body, headers and timeout,
 * plus a required security level and authentication. Wire names come from DataMember, and the
 * DataAnnotations limits take effect only when a validator runs them.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;

namespace callerio.biOnyx.Shared.Models.CommandsData.ExecApiCall
{
    [DataContract]
    public class ApiCallDTO
    {
        [DataMember(Name = "method")]
        [Required]
        public HttpMethod Method { get; set; }

        [DataMember(Name = "url")]
        [Required]
        // Validation: The url should also be valid in case of GET call
        [RegularExpression("^http(s?)://[:/?#[\\]@!$\\u0026\\u0027()*+,;\\u003DA-Za-z0-9\\-._~]+$")] // http:// and https://
        [StringLength(1024, MinimumLength = 8)]
        public string Url { get; set; }

        [DataMember(Name = "body")]
        public BodyDTO Body { get; set; }

        [DataMember(Name = "securityLevel")]
        [Required]
        public CallSecurityLevel SecurityLevel { get; set; }

        /// <summary>
        /// StringLength lets null through, so a thumbprint may be omitted, but a given one must be
        /// exactly 44 characters.
        /// </summary>
        [StringLength(44, MinimumLength = 44)]
        [DataMember(Name = "pinnedCertificateThumbprint")]
        public string PinnedCertificateThumbprint { get; set; }

        /// <summary>
        /// Range is inclusive at both 0 and 60000, and a null timeout passes it.
        /// </summary>
        [DataMember(Name = "timeout")]
        [Range(0, 60000)]
        public int? Timeout { get; set; }

        [DataMember(Name = "additionalHttpHeaders")]
        public Dictionary<string, string> AdditionalHttpHeaders { get; set; }

        [DataMember(Name = "authentication")]
        [Required]
        public AuthenticationMethodDTO Authentication { get; set; }
    }
}
