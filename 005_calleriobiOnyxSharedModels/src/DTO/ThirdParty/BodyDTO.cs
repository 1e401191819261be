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
    [Serializable]
    [DataContract]
    public class BodyDTO :  IEquatable<BodyDTO>
    {
        /// <summary>
        /// Gets or Sets ContentType
        /// </summary>
        [RegularExpression(@"^(text/plain|application/json|application/xml|application/octet-stream)$")]
        [DataMember(Name="contentType", EmitDefaultValue=true)]
        public string ContentType { get; set; }

        /// <summary>
        /// Gets or Sets Content
        /// </summary>
        [Required]
        [MaxLength(1024)]
        [DataMember(Name="content", EmitDefaultValue=true)]
        public string Content { get; set; }
        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            // Content is printed in full, up to the 1024 characters that validation allows.
            var sb = new StringBuilder();
            sb.Append("class BodyDTO {\n");
            sb.Append("  ContentType: ").Append(ContentType).Append("\n");
            sb.Append("  Content: ").Append(Content).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }
  
        /// <summary>
        /// Returns the JSON string presentation of the object
        /// </summary>
        /// <returns>JSON string presentation of the object</returns>
        public string ToJson()
        {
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
            return obj.GetType() == this.GetType() && this.Equals((BodyDTO)obj);
        }

        /// <summary>
        /// Returns true if BodyDTO instances are equal
        /// </summary>
        /// <param name="other">Instance of BodyDTO to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(BodyDTO other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;

            // Both fields compare ordinally through string.Equals(string), so "Application/JSON"
            // differs from "application/json". The content-type pattern accepts only the four
            // lowercase types, with no parameters such as charset.
            return 
                (
                    this.ContentType == other.ContentType ||
                    this.ContentType != null &&
                    this.ContentType.Equals(other.ContentType)
                ) && 
                (
                    this.Content == other.Content ||
                    this.Content != null &&
                    this.Content.Equals(other.Content)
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
                // With both fields null the hash is 41. With only Content set it is 2419 + h, the
                // same as with only ContentType set to that string. Equals still tells these two
                // apart.
                int hash = 41;
                if (this.ContentType != null)
                    hash = hash * 59 + this.ContentType.GetHashCode();
                if (this.Content != null)
                    hash = hash * 59 + this.Content.GetHashCode();
                return hash;
            }
        }

        #region Operators

        /// <summary>
        /// Two null operands are equal, and one null operand is not.
        /// </summary>
        public static bool operator ==(BodyDTO left, BodyDTO right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(BodyDTO left, BodyDTO right)
        {
            return !Equals(left, right);
        }

        #endregion Operators
    }
}
