using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;

namespace callerio.biOnyx.Shared.Models.DTO.ThirdParty
{ 
    /// <summary>
    /// Quota counters for function webhooks. Both values are optional and carry no range
    /// attributes, so negative numbers pass validation.
    /// </summary>
    [DataContract]
    public class FunctionWebhookQuotas
        : IEquatable<FunctionWebhookQuotas>
    {
        [DataMember(Name = "free")]
        public int? Free { get; set; }
        
        [DataMember(Name = "used")]
        public int? Used { get; set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("class FunctionWebhookQuotas {\n");
            sb.Append("  Free: ").Append(Free).Append("\n");
            sb.Append("  Used: ").Append(Used).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }

        /// <summary>
        /// Get the JSON string presentation of the object
        /// </summary>
        /// <returns>JSON string presentation of the object</returns>
        public string ToJson()
        {
            // The DataMember names make the JSON keys "free" and "used"; null values are written
            // as null.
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
            return obj.GetType() == GetType() && Equals((FunctionWebhookQuotas)obj);
        }

        /// <summary>
        /// Returns true if FunctionWebhookQuotas instances are equal
        /// </summary>
        /// <param name="other">Instance of FunctionWebhookQuotas to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(FunctionWebhookQuotas other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;

            // Lifted comparison on int?: two nulls are equal, and null against a value is unequal.
            return 
                (
                    Free == other.Free ||
                    Free != null &&
                    Free.Equals(other.Free)
                ) && 
                (
                    Used == other.Used ||
                    Used != null &&
                    Used.Equals(other.Used)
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
                // Null members are skipped. Free = 3, Used = 2 gives (41 * 59 + 3) * 59 + 2 = 2422
                // * 59 + 2 = 142900. Free = 3, Used = null and Free = null, Used = 3 both give
                // 2422; Equals keeps them apart.
                int hash = 41;

                if (Free != null)
                    hash = hash * 59 + Free.GetHashCode();
                if (Used != null)
                    hash = hash * 59 + Used.GetHashCode();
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
        public static bool operator ==(FunctionWebhookQuotas left, FunctionWebhookQuotas right)
        {
            return Equals(left, right);
        }

        /// <summary>
        /// Not Equals
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator !=(FunctionWebhookQuotas left, FunctionWebhookQuotas right)
        {
            return !Equals(left, right);
        }

        #endregion Operators
    }
}
