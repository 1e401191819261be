using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;

namespace callerio.biOnyx.Shared.Models.DTO.ThirdParty
{ 
    /// <summary>
    /// Contains the definition for a function webhook. The function webhook definition provides the URL where it should be called as well as
    /// optional security features like pinning certificates or configuring authentications. If an authentication is needed, it can be defined in
    /// the referred authentication method
    /// </summary>
    /// <remarks>
    /// <para>
    ///     Based on the defined CallSecurityLevel, different URLs are allowed. The possible levels and
    ///     variants are the following
    /// </para>
    /// <list type="bullet">
    ///     <item>
    ///         High: Https only
    ///         <ul>
    ///             <li>PinnedCertificate: Optional</li>
    ///             <li>Allowed URLs: Absolute URLs with https</li>
    ///         </ul>
    ///     </item>
    ///     <item>
    ///         Medium: Any URL. Where available prefer https, fall back to http
    ///         <ul>
    ///             <li>Pinned Certificate: Ignored</li>
    ///             <li>Allowed URLs: Absolute URLs with http or https</li>
    ///         </ul>
    ///     </item>
    ///     <item>
    ///         Low: HTTP only
    ///         <ul>
    ///             <li>Pinned Certificate: Ignored</li>
    ///             <li>Allowed URLs: Absolute URLs with http</li>
    ///         </ul>
    ///     </item>
    /// </list>
    /// <para>
    ///     If no authentication is configured this will result in a HttpRequest WITHOUT authentication. This MIGHT
    ///     not make sense for all APIs. Components at the edge should fail hard and prevent this. Components
    ///     in the core provide this information as an API for the edge, but must not block the call in order to not lock
    ///     users out.
    /// </para>
    /// <para>
    ///     A message will be transmitted using the defined method and content-type. Those define if the body is allowed.
    ///     If it is, the system uses its MIME types to transform the message into the correct content-type and adds it as the HTTP body.
    ///     The additional header fields can be used for any additional HTTP headers (i.e. "Accept")
    /// </para>
    /// <para>
    ///     For security reasons, custom HTTP headers are not allowed. This includes "Authorization" as well which
    ///     is defined in the authentication method.
    /// </para>
    /// </remarks>
    [DataContract]
    public class FunctionWebhookDefinitionDTO
        : IEquatable<FunctionWebhookDefinitionDTO>
    {
        /// <summary>
        /// "method"
        /// </summary>
        [DataMember(Name = "method")]
        [Required]
        public HttpMethod Method { get; set; }
        
        /// <summary>
        /// "url"
        /// </summary>
        [DataMember(Name = "url")]
        [Required]
        [StringLength(1024, MinimumLength = 8)]
        [RegularExpression(@"^http(s?)://([:/?#[\]@!$\u0026\u0027()*+,;\u003DA-Za-z0-9\-._~]|(%[0-9A-Fa-f]{2}))+$")]
        public string Url { get; set; }
        
        /// <summary>
        /// Optional. Equality and hashing include it through its own Equals and GetHashCode.
        /// </summary>
        [DataMember(Name = "body")]
        public BodyDTO Body { get; set; }
        
        /// <summary>
        /// The class remarks describe which schemes each level permits. The Url pattern itself
        /// accepts http and https alike.
        /// </summary>
        [DataMember(Name = "securityLevel")]
        [Required]
        public CallSecurityLevel SecurityLevel { get; set; }

        /// <summary>
        /// Accepts one PEM block: optional leading and trailing CR/LF, then BEGIN CERTIFICATE, only
        /// base64 characters and line breaks, then END CERTIFICATE. Spaces or a second block fail
        /// the pattern. Null passes, since neither attribute checks a null value.
        /// </summary>
        [DataMember(Name = "pinnedCertificate")]
        [RegularExpression(@"^[\u000A\u000D]*-{5}BEGIN CERTIFICATE-{5}[\u000A\u000Da-zA-Z0-9+/\u003D]+-{5}END CERTIFICATE-{5}[\u000A\u000D]*$")]
        [StringLength(8192, MinimumLength = 50)]
        public string PinnedCertificate { get; set; }

        /// <summary>
        /// Inclusive bounds, so 0 and 60000 both pass; null skips the check.
        /// </summary>
        [DataMember(Name = "timeout")]
        [Range(0, 60000)]
        public int? Timeout { get; set; }
        
        /// <summary>
        /// Used to defined further HTTP headers for this call. Note: For security reasons "Authorization" or similar are not allowed.
        /// </summary>
        [DataMember(Name = "additionalHttpHeaders")]
        public Dictionary<string, string> AdditionalHttpHeaders { get; set; }

        /// <summary>
        /// "authentication"
        /// </summary>
        [DataMember(Name = "authentication")]
        [Required]
        public AuthenticationMethodDTO Authentication { get; set; }
        
        /// <summary>
        /// Prints the pinned certificate in full. Headers go through the dictionary's own ToString,
        /// which yields its type name rather than the entries.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("class FunctionWebhookDefinitionDTO {\n");
            sb.Append("  Method: ").Append(Method).Append("\n");
            sb.Append("  Url: ").Append(Url).Append("\n");
            sb.Append("  Body: ").Append(Body).Append("\n");
            sb.Append("  SecurityLevel: ").Append(SecurityLevel).Append("\n");
            sb.Append("  PinnedCertificate: ").Append(PinnedCertificate).Append("\n");
            sb.Append("  Timeout: ").Append(Timeout).Append("\n");
            sb.Append("  AdditionalHttpHeaders: ").Append(AdditionalHttpHeaders).Append("\n");
            sb.Append("  Authentication: ").Append(Authentication).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }

        /// <summary>
        /// Get the JSON string presentation of the object
        /// </summary>
        /// <returns>JSON string presentation of the object</returns>
        public string ToJson()
        {
            // Because the class carries DataContract, Json.NET writes only DataMember properties,
            // under their given names such as "pinnedCertificate".
            return JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented);
        }

        /// <summary>
        /// Returns true if objects are equal
        /// </summary>
        /// <param name="obj">Object to be compared</param>
        /// <returns>Boolean</returns>
        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Exact type match: an instance of a subclass never equals an instance of this class,
            // even with the same values.
            return obj.GetType() == GetType() && Equals((FunctionWebhookDefinitionDTO)obj);
        }

        /// <summary>
        /// Returns true if FunctionWebhookDefinitionDTO instances are equal
        /// </summary>
        /// <param name="other">Instance of FunctionWebhookDefinitionDTO to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(FunctionWebhookDefinitionDTO other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;

            // Nullable and reference members match when both are null. Method and SecurityLevel
            // are value types and are always compared. Headers match only when both dictionaries
            // enumerate the same pairs in the same order, so equal content in a different
            // enumeration order compares unequal.
            return 
                (
                    Method == other.Method ||
                    Method.Equals(other.Method)
                ) && 
                (
                    Url == other.Url ||
                    Url != null &&
                    Url.Equals(other.Url)
                ) && 
                (
                    Body == other.Body ||
                    Body != null &&
                    Body.Equals(other.Body)
                ) && 
                (
                    SecurityLevel == other.SecurityLevel ||
                    SecurityLevel.Equals(other.SecurityLevel)
                ) && 
                (
                    PinnedCertificate == other.PinnedCertificate ||
                    PinnedCertificate != null &&
                    PinnedCertificate.Equals(other.PinnedCertificate)
                ) && 
                (
                    Timeout == other.Timeout ||
                    Timeout != null &&
                    Timeout.Equals(other.Timeout)
                ) && 
                (
                    AdditionalHttpHeaders == other.AdditionalHttpHeaders ||
                    AdditionalHttpHeaders != null &&
                    other.AdditionalHttpHeaders != null &&
                    AdditionalHttpHeaders.SequenceEqual(other.AdditionalHttpHeaders)
                ) && 
                (
                    Authentication == other.Authentication ||
                    Authentication != null &&
                    Authentication.Equals(other.Authentication)
                );
        }

        /// <summary>
        /// Gets the hash code
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            unchecked // Overflow is fine, just wrap
            {
                // Seed 41 and multiplier 59; null members are skipped. With every reference member
                // null the result is (41 * 59 + Method hash) * 59 + SecurityLevel hash, that is
                // (2419 + Method hash) * 59 + SecurityLevel hash.
                int hash = 41;

                    hash = hash * 59 + Method.GetHashCode();
                    if (Url != null)
                        hash = hash * 59 + Url.GetHashCode();
                    if (Body != null)
                        hash = hash * 59 + Body.GetHashCode();
                    hash = hash * 59 + SecurityLevel.GetHashCode();
                    if (PinnedCertificate != null)
                        hash = hash * 59 + PinnedCertificate.GetHashCode();
                    if (Timeout != null)
                        hash = hash * 59 + Timeout.GetHashCode();
                    if (AdditionalHttpHeaders != null)
                        hash = hash * 59 + AdditionalHttpHeaders.GetHashCode();
                    if (Authentication != null)
                        hash = hash * 59 + Authentication.GetHashCode();
                return hash;
            }
        }

        #region Operators

        /// <summary>
        /// Equals
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator ==(FunctionWebhookDefinitionDTO left, FunctionWebhookDefinitionDTO right)
        {
            // Calls the static object.Equals, so two nulls are equal and one null against an
            // instance is unequal without calling an instance method.
            return Equals(left, right);
        }

        /// <summary>
        /// Not Equals
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator !=(FunctionWebhookDefinitionDTO left, FunctionWebhookDefinitionDTO right)
        {
            return !Equals(left, right);
        }

        #endregion Operators
    }
}
