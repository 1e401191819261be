using System;
using System.Linq;
using System.Text;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using JsonSubTypes;

namespace callerio.biOnyx.Shared.Models.DTO.ThirdParty
{ 
    /// <summary>
    /// 
    /// </summary>
    [JsonConverter(typeof(JsonSubtypes), "ApiAuthenticationType")]
    [JsonSubtypes.KnownSubType(typeof(OAuth2IssuedAccessTokenAuthenticationMethodDTO), AuthenticationMethodType.OAuth2IssuedAccessToken)]
    [JsonSubtypes.KnownSubType(typeof(OAuth2IssuedRefreshTokenAuthenticationMethodDTO), AuthenticationMethodType.OAuth2IssuedRefreshToken)]
    [JsonSubtypes.KnownSubType(typeof(NoAuthenticationMethodDTO), AuthenticationMethodType.None)]
    [Serializable]
    [DataContract]
    public class AuthenticationMethodDTO :  IEquatable<AuthenticationMethodDTO>
    {
        /// <summary>
        /// Gets or Sets ApiAuthenticationType
        /// </summary>
        [Required]
        [DataMember(Name="apiAuthenticationType", EmitDefaultValue=true)]
        public AuthenticationMethodType ApiAuthenticationType { get; set; }

        /// <summary>
        /// Gets or Sets ExpiresIn
        /// </summary>
        [Range(0, 2147483647)]
        [DataMember(Name="expiresIn", EmitDefaultValue=true)]
        public int? ExpiresIn { get; set; }
        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            // Only the two fields declared in this class are printed.
            var sb = new StringBuilder();
            sb.Append("class AuthenticationMethodDTO {\n");
            sb.Append("  ApiAuthenticationType: ").Append(ApiAuthenticationType).Append("\n");
            sb.Append("  ExpiresIn: ").Append(ExpiresIn).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }
  
        /// <summary>
        /// Returns the JSON string presentation of the object
        /// </summary>
        /// <returns>JSON string presentation of the object</returns>
        public string ToJson()
        {
            // This serializes the runtime type. When JSON is read as AuthenticationMethodDTO, the
            // JsonSubtypes converter picks the concrete class from the ApiAuthenticationType
            // value: OAuth2IssuedAccessToken, OAuth2IssuedRefreshToken or None.
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        /// <summary>
        /// Returns true if objects are equal
        /// </summary>
        /// <param name="obj">Object to be compared</param>
        /// <returns>Boolean</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Because the runtime type must match, a NoAuthenticationMethodDTO never equals a
            // plain AuthenticationMethodDTO with the same values. Calling the typed Equals
            // directly skips this check and compares only the two fields declared here.
            return obj.GetType() == this.GetType() && this.Equals((AuthenticationMethodDTO)obj);
        }

        /// <summary>
        /// Returns true if AuthenticationMethodDTO instances are equal
        /// </summary>
        /// <param name="other">Instance of AuthenticationMethodDTO to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(AuthenticationMethodDTO other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;

            // ExpiresIn of null equals only null, so 0 and null differ.
            return 
                (
                    this.ApiAuthenticationType == other.ApiAuthenticationType ||
                    this.ApiAuthenticationType.Equals(other.ApiAuthenticationType)
                ) && 
                (
                    this.ExpiresIn == other.ExpiresIn ||
                    this.ExpiresIn != null &&
                    this.ExpiresIn.Equals(other.ExpiresIn)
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
                int hash = 41;
                    // The enum property is non-nullable, so it always contributes. With ExpiresIn
                    // null and an underlying enum value of 0, the result is 41*59 + 0 = 2419.
                    hash = hash * 59 + this.ApiAuthenticationType.GetHashCode();
                if (this.ExpiresIn != null)
                    hash = hash * 59 + this.ExpiresIn.GetHashCode();
                return hash;
            }
        }

        #region Operators

        /// <summary>
        /// Null handling is left to the static object.Equals: two nulls are equal and one null is
        /// not.
        /// </summary>
        public static bool operator ==(AuthenticationMethodDTO left, AuthenticationMethodDTO right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(AuthenticationMethodDTO left, AuthenticationMethodDTO right)
        {
            return !Equals(left, right);
        }

        #endregion Operators
    }
}
