using System;
using System.Linq;
using System.Text;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace callerio.biOnyx.Shared.Models.DTO.ThirdParty
{ 
    /// <summary>
    /// 
    /// </summary>
    [DataContract]
    public class EncryptedFunctionWebhookDTO : InternalFunctionWebhookSummaryDTO,  IEquatable<EncryptedFunctionWebhookDTO>
    {
        /// <summary>
        /// Gets or Sets EncryptedDefinition
        /// </summary>
        [RegularExpression(@"^[A-Za-z0-9+/\s]*(\u003D{0,2})$")]
        [DataMember(Name="encryptedDefinition", EmitDefaultValue=true)]
        public string EncryptedDefinition { get; set; }
        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            // Only EncryptedDefinition is printed. Fields inherited from
            // InternalFunctionWebhookSummaryDTO are left out.
            var sb = new StringBuilder();
            sb.Append("class EncryptedFunctionWebhookDTO {\n");
            sb.Append("  EncryptedDefinition: ").Append(EncryptedDefinition).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }
  
        /// <summary>
        /// Returns the JSON string presentation of the object
        /// </summary>
        /// <returns>JSON string presentation of the object</returns>
        public string ToJson()
        {
            // This serializes the runtime type, so the JSON can hold members declared on the base
            // class that ToString leaves out.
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
            // The exact runtime type must match before the typed comparison runs.
            return obj.GetType() == this.GetType() && this.Equals((EncryptedFunctionWebhookDTO)obj);
        }

        /// <summary>
        /// Returns true if EncryptedFunctionWebhookDTO instances are equal
        /// </summary>
        /// <param name="other">Instance of EncryptedFunctionWebhookDTO to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(EncryptedFunctionWebhookDTO other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;

            // string.Equals(string) is ordinal, so this matches EncryptedActionWebhookDTO's
            // explicit ordinal comparison. Inherited fields take no part, and GetHashCode follows
            // the same rule.
            return 
                (
                    this.EncryptedDefinition == other.EncryptedDefinition ||
                    this.EncryptedDefinition != null &&
                    this.EncryptedDefinition.Equals(other.EncryptedDefinition)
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
                // A null definition gives 41. Otherwise the result is 2419 plus the string's hash.
                int hash = 41;
                if (this.EncryptedDefinition != null)
                    hash = hash * 59 + this.EncryptedDefinition.GetHashCode();
                return hash;
            }
        }

        #region Operators

        public static bool operator ==(EncryptedFunctionWebhookDTO left, EncryptedFunctionWebhookDTO right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(EncryptedFunctionWebhookDTO left, EncryptedFunctionWebhookDTO right)
        {
            return !Equals(left, right);
        }

        #endregion Operators
    }
}
