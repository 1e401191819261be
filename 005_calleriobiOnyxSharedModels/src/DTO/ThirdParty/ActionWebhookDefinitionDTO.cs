using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace callerio.biOnyx.Shared.Models.DTO.ThirdParty
{
    /// <summary>
    /// Definition of webhook action.
    /// </summary>
    [DataContract]
    public class ActionWebhookDefinitionDTO : global::System.IEquatable<ActionWebhookDefinitionDTO>
    {
        /// <summary>
        /// Gets or Sets Method
        /// </summary>
        [DataMember(Name = "method")]
        [Required]
        public HttpMethod Method { get; set; }
        /// <summary>
        /// Address of webhook endpoint.
        /// </summary>
        /// <value>Address of webhook endpoint.</value>
        [DataMember(Name = "url")]
        [Required]
        [RegularExpression(@"^http(s?)://[:/?#[\]@!$\u0026\u0027()*+,;\u003DA-Za-z0-9\-._~]+$")]
        [StringLength(1024, MinimumLength = 8)]
        public string Url { get; set; }

        /// <summary>
        /// Gets or Sets Body
        /// </summary>
        [DataMember(Name = "body")]
        public BodyDTO Body { get; set; }

        /// <summary>
        /// Gets or Sets SecurityLevel
        /// </summary>
        [DataMember(Name = "securityLevel")]
        [Required]
        public CallSecurityLevel SecurityLevel { get; set; }

        /// <summary>
        /// Timeout of call in [ms].
        /// </summary>
        /// <value>Timeout of call in [ms].</value>
        [DataMember(Name = "timeout")]
        [Range(0, 60000)]
        public int? Timeout { get; set; }

        /// <summary>
        /// Gets or Sets AdditionalHttpHeaders
        /// </summary>
        [DataMember(Name = "additionalHttpHeaders")]
        public Dictionary<string, string> AdditionalHttpHeaders { get; set; }

        /// <summary>
        /// Gets or Sets Authentication
        /// </summary>
        [DataMember(Name = "authentication")]
        [Required]
        public AuthenticationMethodDTO Authentication { get; set; }

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("class ActionWebhookDefinitionDTO {\n");
            sb.Append("  Method: ").Append(Method).Append("\n");
            sb.Append("  Url: ").Append(Url).Append("\n");
            sb.Append("  Body: ").Append(Body).Append("\n");
            sb.Append("  SecurityLevel: ").Append(SecurityLevel).Append("\n");
            // A null Timeout appends nothing, leaving the label empty.
            sb.Append("  Timeout: ").Append(Timeout).Append("\n");
            // Dictionary has no ToString override, so this prints its type name, not its entries.
            sb.Append("  AdditionalHttpHeaders: ").Append(AdditionalHttpHeaders).Append("\n");
            sb.Append("  Authentication: ").Append(Authentication).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }

        /// <summary>
        /// Returns the JSON string presentation of the object
        /// </summary>
        /// <returns>JSON string presentation of the object</returns>
        public string ToJson()
        {
            // Newtonsoft honours the DataContract attributes, so keys are the DataMember names
            // such as "url" and "timeout", and null members are written as null.
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        /// <summary>
        /// Returns true if objects are equal
        /// </summary>
        /// <param name="obj">Object to be compared</param>
        /// <returns>Boolean</returns>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type match keeps a derived instance from equalling a base one, so the
            // comparison stays symmetric, and the cast cannot fail after it.
            return obj.GetType() == GetType() && Equals((ActionWebhookDefinitionDTO)obj);
        }

        /// <summary>
        /// Returns true if ActionWebhookDefinitionDTO instances are equal
        /// </summary>
        /// <param name="other">Instance of ActionWebhookDefinitionDTO to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(ActionWebhookDefinitionDTO other)
        {
            // This goes through the overloaded == operator, which falls to object.Equals; with a
            // null operand that returns before calling back into this method.
            if (other == null)
                return false;

            if (ReferenceEquals(this, other)) return true;

            // Fields are compared in declaration order and the first mismatch ends the check. Url
            // is compared ordinally, so case differences count. Headers match only when both
            // dictionaries yield the same pairs in the same enumeration order.
            return
                (
                    Method == other.Method ||
                    Method.Equals(other.Method)
                ) &&
                (
                    Url == other.Url ||
                    Url != null &&
                    Url.Equals(other.Url, global::System.StringComparison.Ordinal)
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
                // Null members are skipped rather than mixed in as zero. With only Method and
                // SecurityLevel set, the result is (41 * 59 + h(Method)) * 59 + h(SecurityLevel),
                // i.e. 142721 + 59 * h(Method) + h(SecurityLevel).
                int hashCode = 41;

                hashCode = (hashCode * 59) + Method.GetHashCode();
                if (Url != null)
                    hashCode = (hashCode * 59) + Url.GetHashCode();
                if (Body != null)
                    hashCode = (hashCode * 59) + Body.GetHashCode();
                hashCode = (hashCode * 59) + SecurityLevel.GetHashCode();
                if (Timeout != null)
                    hashCode = (hashCode * 59) + Timeout.GetHashCode();
                if (AdditionalHttpHeaders != null)
                    foreach (var header in AdditionalHttpHeaders)
                        hashCode = (hashCode * 59) + (header.Key.GetHashCode() * 31) + (header.Value?.GetHashCode() ?? 0);
                if (Authentication != null)
                    hashCode = (hashCode * 59) + Authentication.GetHashCode();
                return hashCode;
            }
        }

        #region Operators

        public static bool operator ==(ActionWebhookDefinitionDTO left, ActionWebhookDefinitionDTO right)
        {
            // object.Equals treats two nulls as equal and one null as unequal, and otherwise
            // defers to the virtual Equals(object).
            return Equals(left, right);
        }

        public static bool operator !=(ActionWebhookDefinitionDTO left, ActionWebhookDefinitionDTO right)
        {
            return !Equals(left, right);
        }

        #endregion Operators
    }
}
