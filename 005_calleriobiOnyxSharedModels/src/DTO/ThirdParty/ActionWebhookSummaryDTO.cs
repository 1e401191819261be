/*
 * Holds a summary of one action webhook: its identifier, three validated name strings, an optional
 * expiry time and a modification state kept as plain text. The data-contract names set the JSON
 * keys, and because EmitDefaultValue is true, null members are still written out. Equality
 * compares all six properties by value, with strings compared ordinally. The hash code mixes the
 * same properties, and the == and != operators route through Equals, so all three give the same
 * answer.
 */
using System;
using System.Linq;
using System.Text;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.ComponentModel.DataAnnotations;

namespace callerio.biOnyx.Shared.Models.DTO.ThirdParty
{ 
    /// <summary>
    /// 
    /// </summary>
    [DataContract]
    public class ActionWebhookSummaryDTO :  IEquatable<ActionWebhookSummaryDTO>
    {
        /// <summary>
        /// Defines ModificationState
        /// </summary>
        public enum ModificationStateEnum
        {
            /// <summary>
            /// Enum None for "None"
            /// </summary>
            [EnumMember(Value = "None")]
            None = 10,
            /// <summary>
            /// Enum UpdateRequested for "UpdateRequested"
            /// </summary>
            [EnumMember(Value = "UpdateRequested")]
            UpdateRequested = 20,
            /// <summary>
            /// Enum DeleteRequested for "DeleteRequested"
            /// </summary>
            [EnumMember(Value = "DeleteRequested")]
            DeleteRequested = 30
        }

        /// <summary>
        /// Gets or Sets ActionWebhookId
        /// </summary>
        [DataMember(Name="actionWebhookId", EmitDefaultValue=true)]
        public Guid? ActionWebhookId { get; set; }

        /// <summary>
        /// Gets or Sets IntegrationName
        /// </summary>
        [Required]
        [RegularExpression(@"^(?![\d\s])[\w\p{P}\u0020]*[\w\p{P}]$")]
        [StringLength(128, MinimumLength=0)]
        [DataMember(Name="integrationName", EmitDefaultValue=true)]
        public string IntegrationName { get; set; }

        /// <summary>
        /// Gets or Sets LocationName
        /// </summary>
        [RegularExpression(@"^(?![\d\s])[\w\p{P}\u0020]*[\w\p{P}]$")]
        [StringLength(128, MinimumLength=0)]
        [DataMember(Name="locationName", EmitDefaultValue=true)]
        public string LocationName { get; set; }

        /// <summary>
        /// Gets or Sets FunctionName
        /// </summary>
        [RegularExpression(@"^(?![\d\s])[\w\p{P}\u0020]*[\w\p{P}]$")]
        [StringLength(50, MinimumLength=0)]
        [DataMember(Name="functionName", EmitDefaultValue=true)]
        public string FunctionName { get; set; }

        /// <summary>
        /// Gets or Sets ExpiresAt
        /// </summary>
        [DataMember(Name="expiresAt", EmitDefaultValue=true)]
        public DateTimeOffset? ExpiresAt { get; set; }

        /// <summary>
        /// Gets or Sets ModificationState
        /// </summary>
        [DataMember(Name="modificationState", EmitDefaultValue=true)]
        public string ModificationState { get; set; }
        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            // Builds one line per property. A null value appends nothing, so it shows as an empty
            // value after its label. ExpiresAt is printed with its default ToString formatting.
            var sb = new StringBuilder();
            sb.Append("class ActionWebhookSummaryDTO {\n");
            sb.Append("  ActionWebhookId: ").Append(ActionWebhookId).Append("\n");
            sb.Append("  IntegrationName: ").Append(IntegrationName).Append("\n");
            sb.Append("  LocationName: ").Append(LocationName).Append("\n");
            sb.Append("  FunctionName: ").Append(FunctionName).Append("\n");
            sb.Append("  ExpiresAt: ").Append(ExpiresAt).Append("\n");
            sb.Append("  ModificationState: ").Append(ModificationState).Append("\n");
            // The closing brace and trailing newline keep the output the same shape when several
            // summaries are joined together.
            sb.Append("}\n");
            return sb.ToString();
        }
  
        /// <summary>
        /// Returns the JSON string presentation of the object
        /// </summary>
        /// <returns>JSON string presentation of the object</returns>
        public string ToJson()
        {
            // Newtonsoft.Json honours the DataContract and DataMember attributes, so the keys are
            // camelCase names such as "actionWebhookId" rather than the property names.
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        /// <summary>
        /// Returns true if objects are equal
        /// </summary>
        /// <param name="obj">Object to be compared</param>
        /// <returns>Boolean</returns>
        public override bool Equals(object obj)
        {
            // This null check comes first so the GetType call below never runs on null.
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // The runtime types must match exactly, so an instance of a derived class never equals
            // a base instance with the same values.
            return obj.GetType() == this.GetType() && this.Equals((ActionWebhookSummaryDTO)obj);
        }

        /// <summary>
        /// Returns true if ActionWebhookSummaryDTO instances are equal
        /// </summary>
        /// <param name="other">Instance of ActionWebhookSummaryDTO to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(ActionWebhookSummaryDTO other)
        {
            // This uses the overloaded == operator. That operator calls static object.Equals,
            // which returns false for a null argument without recursing back into this method.
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;

            // Each property is equal when both sides are null or both hold equal values. The
            // string properties use ordinal comparison, so "None" and "none" differ.
            // ModificationState is compared as raw text, not as ModificationStateEnum.
            return 
                (
                    this.ActionWebhookId == other.ActionWebhookId ||
                    this.ActionWebhookId != null &&
                    this.ActionWebhookId.Equals(other.ActionWebhookId)
                ) && 
                (
                    this.IntegrationName == other.IntegrationName ||
                    this.IntegrationName != null &&
                    this.IntegrationName.Equals(other.IntegrationName, StringComparison.Ordinal)
                ) && 
                (
                    this.LocationName == other.LocationName ||
                    this.LocationName != null &&
                    this.LocationName.Equals(other.LocationName, StringComparison.Ordinal)
                ) && 
                (
                    this.FunctionName == other.FunctionName ||
                    this.FunctionName != null &&
                    this.FunctionName.Equals(other.FunctionName, StringComparison.Ordinal)
                ) && 
                (
                    this.ExpiresAt == other.ExpiresAt ||
                    this.ExpiresAt != null &&
                    this.ExpiresAt.Equals(other.ExpiresAt)
                ) && 
                (
                    this.ModificationState == other.ModificationState ||
                    this.ModificationState != null &&
                    this.ModificationState.Equals(other.ModificationState, StringComparison.Ordinal)
                );
        }

        /// <summary>
        /// Gets the hash code
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            // Unchecked lets the multiply-and-add wrap on overflow instead of throwing, even if
            // the project enables checked arithmetic.
            unchecked // Overflow is fine, just wrap
            {
                // Starts from 41, then for each non-null property computes hash * 59 + that
                // property's hash. For example, with only IntegrationName set and a string hash of
                // h, the result is 41 * 59 + h = 2419 + h.
                int hash = 41;
                // Null properties are skipped rather than mixed in as zero. Equal objects have the
                // same properties null, so they still get equal hashes.
                if (this.ActionWebhookId != null)
                    hash = hash * 59 + this.ActionWebhookId.GetHashCode();
                if (this.IntegrationName != null)
                    hash = hash * 59 + this.IntegrationName.GetHashCode();
                if (this.LocationName != null)
                    hash = hash * 59 + this.LocationName.GetHashCode();
                if (this.FunctionName != null)
                    hash = hash * 59 + this.FunctionName.GetHashCode();
                if (this.ExpiresAt != null)
                    hash = hash * 59 + this.ExpiresAt.GetHashCode();
                if (this.ModificationState != null)
                    hash = hash * 59 + this.ModificationState.GetHashCode();
                // Every property is settable, so changing one after the object is used as a
                // dictionary key or set member changes its hash and makes it unfindable.
                return hash;
            }
        }

        #region Operators

        /// <summary>
        /// Static object.Equals returns true for two nulls and false if only one side is null.
        /// Otherwise it calls the virtual Equals(object) override.
        /// </summary>
        public static bool operator ==(ActionWebhookSummaryDTO left, ActionWebhookSummaryDTO right)
        {
            return Equals(left, right);
        }

        /// <summary>
        /// This is defined as the exact negation of == so the two operators can never disagree.
        /// </summary>
        public static bool operator !=(ActionWebhookSummaryDTO left, ActionWebhookSummaryDTO right)
        {
            return !Equals(left, right);
        }

        #endregion Operators
    }
}
