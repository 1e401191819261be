using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;

namespace callerio.biOnyx.Shared.Models.DTO.ThirdParty
{ 
    /// <summary>
    /// Full record: the inherited summary fields plus the call definition. JSON output includes
    /// both, since the base class also carries DataContract.
    /// </summary>
    [DataContract]
    public class FunctionWebhookDTO
        : FunctionWebhookSummaryDTO, IEquatable<FunctionWebhookDTO>
    {
        [DataMember(Name = "definition")]
        [Required]
        public FunctionWebhookDefinitionDTO Definition { get; set; }

        /// <summary>
        /// Prints Definition only; inherited summary fields are left out.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("class FunctionWebhookDTO {\n");
            sb.Append("  Definition: ").Append(Definition).Append("\n");            
            sb.Append("}\n");
            return sb.ToString();
        }

        /// <summary>
        /// Get the JSON string presentation of the object
        /// </summary>
        /// <returns>JSON string presentation of the object</returns>
        public string ToJson()
        {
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
            // A FunctionWebhookDTO never equals a plain FunctionWebhookSummaryDTO, even with
            // matching fields.
            return obj.GetType() == GetType() && Equals((FunctionWebhookDTO)obj);
        }

        /// <summary>
        /// Returns true if FunctionWebhookDTO instances are equal
        /// </summary>
        /// <param name="other">Instance of FunctionWebhookDTO to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(FunctionWebhookDTO other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;

            // Only Definition is compared. Inherited summary fields such as FunctionWebhookId or
            // ExpiresAt play no part, so two records differing only there are equal.
            return 
                (
                    Definition == other.Definition ||
                    Definition != null &&
                    Definition.Equals(other.Definition)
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

                // The hash covers Definition alone, matching the members Equals compares. With a
                // null Definition it stays 41.
                if (Definition != null)
                    hash = hash * 59 + Definition.GetHashCode();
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
        public static bool operator ==(FunctionWebhookDTO left, FunctionWebhookDTO right)
        {
            return Equals(left, right);
        }

        /// <summary>
        /// Not Equals
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator !=(FunctionWebhookDTO left, FunctionWebhookDTO right)
        {
            return !Equals(left, right);
        }

        #endregion Operators
    }
}
