/*
 * Carries the summary fields of a function webhook (id, names, expiry and a pending-modification
 * marker) for JSON transfer, with validation attributes that limit the names and value-based
 * equality. ToString and ToJson render the same properties for logs and payloads, while Equals,
 * GetHashCode and the == and != operators all compare or hash the same six properties, so they
 * stay consistent with one another.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;

namespace callerio.biOnyx.Shared.Models.DTO.ThirdParty
{ 
    [DataContract]
    public class FunctionWebhookSummaryDTO
        : IEquatable<FunctionWebhookSummaryDTO>
    {
        /// <summary>
        /// Nullable, so a summary can exist before an id is assigned; null ids compare equal only
        /// to other null ids.
        /// </summary>
        [DataMember(Name = "functionWebhookId")]
        public Guid? FunctionWebhookId { get; set; }

        /// <summary>
        /// Required rejects null and empty text, so at least one character is needed despite
        /// MinimumLength 0. The pattern forbids a leading digit or whitespace and a trailing space,
        /// and allows only letters, numbers, punctuation and plain spaces: "Main St" passes, "
        /// Main", "1st" and "Main " fail, and "A+B" fails because '+' is a symbol, not punctuation.
        /// </summary>
        [DataMember(Name = "integrationName")]
        [Required]
        [StringLength(128, MinimumLength = 0)]
        [RegularExpression(@"^(?![\d\s])[\p{L}\p{N}\p{P}\u0020]*[\p{L}\p{N}\p{P}]$")]
        public string IntegrationName { get; set; }

        /// <summary>
        /// Same character rules as IntegrationName, but without Required, so null or empty text
        /// skips the pattern and is accepted.
        /// </summary>
        [DataMember(Name = "locationName")]
        [StringLength(128, MinimumLength = 0)]
        [RegularExpression(@"^(?![\d\s])[\p{L}\p{N}\p{P}\u0020]*[\p{L}\p{N}\p{P}]$")]
        public string LocationName { get; set; }

        /// <summary>
        /// Shorter limit of 50 characters than the other names; the same pattern applies to any
        /// non-empty value.
        /// </summary>
        [DataMember(Name = "functionName")]
        [StringLength(50, MinimumLength = 0)]
        [RegularExpression(@"^(?![\d\s])[\p{L}\p{N}\p{P}\u0020]*[\p{L}\p{N}\p{P}]$")]
        public string FunctionName { get; set; }

        [DataMember(Name = "expiresAt")]
        public DateTimeOffset? ExpiresAt { get; set; }
        
        /// <summary>
        /// Gets or Sets ModificationState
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
            DeleteRequested = 30,

            /// <summary>
            /// No modification is pending, so the webhook may be edited.
            /// </summary>
            EditingMode = None,

            /// <summary>
            /// Deletion was requested.
            /// </summary>
            DeleteWebhook = DeleteRequested,

            /// <summary>
            /// An update was requested.
            /// </summary>
            AnyUpdated = UpdateRequested,

            /// <summary>
            /// The function was removed, so the webhook is to be deleted.
            /// </summary>
            FunctionRemoved = DeleteRequested
        }

        /// <summary>
        /// Held as free text rather than as ModificationStateEnum, so validation does not restrict
        /// it, and equality and hashing compare the text exactly: "None" and "none" are different
        /// states here.
        /// </summary>
        [DataMember(Name = "modificationState")]
        public string ModificationState { get; set; }

        /// <summary>
        /// Null properties are appended as nothing, leaving just the label on that line; ExpiresAt
        /// is formatted with the current culture.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("class FunctionWebhookSummaryDTO {\n");
            sb.Append("  FunctionWebhookId: ").Append(FunctionWebhookId).Append("\n");
            sb.Append("  IntegrationName: ").Append(IntegrationName).Append("\n");
            sb.Append("  LocationName: ").Append(LocationName).Append("\n");
            sb.Append("  FunctionName: ").Append(FunctionName).Append("\n");
            sb.Append("  ExpiresAt: ").Append(ExpiresAt).Append("\n");
            sb.Append("  ModificationState: ").Append(ModificationState).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }

        /// <summary>
        /// Get the JSON string presentation of the object
        /// </summary>
        /// <returns>JSON string presentation of the object</returns>
        public string ToJson()
        {
            // Because the class is marked DataContract, Json.NET writes only DataMember properties
            // under their given names, such as "functionWebhookId".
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
            // The runtime type check makes an instance of a derived class unequal to a plain
            // summary through this path, even when all six properties match.
            return obj.GetType() == GetType() && Equals((FunctionWebhookSummaryDTO)obj);
        }

        /// <summary>
        /// Returns true if FunctionWebhookSummaryDTO instances are equal
        /// </summary>
        /// <param name="other">Instance of FunctionWebhookSummaryDTO to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(FunctionWebhookSummaryDTO other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;

            // Each clause is true when both sides are null or hold equal values; a null on only
            // one side fails that clause and so the whole comparison.
            return 
                (
                    FunctionWebhookId == other.FunctionWebhookId ||
                    FunctionWebhookId != null &&
                    FunctionWebhookId.Equals(other.FunctionWebhookId)
                ) && 
                (
                    IntegrationName == other.IntegrationName ||
                    IntegrationName != null &&
                    IntegrationName.Equals(other.IntegrationName)
                ) && 
                (
                    LocationName == other.LocationName ||
                    LocationName != null &&
                    LocationName.Equals(other.LocationName)
                ) && 
                (
                    FunctionName == other.FunctionName ||
                    FunctionName != null &&
                    FunctionName.Equals(other.FunctionName)
                ) && 
                (
                    ExpiresAt == other.ExpiresAt ||
                    ExpiresAt != null &&
                    ExpiresAt.Equals(other.ExpiresAt)
                ) && 
                (
                    ModificationState == other.ModificationState ||
                    ModificationState != null &&
                    ModificationState.Equals(other.ModificationState)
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

                // Null properties are skipped rather than hashed as zero. With every property null
                // the result stays 41; with only IntegrationName set it is 41 * 59 + that string's
                // hash, that is 2419 + hash, wrapping on overflow. Equal objects have the same
                // null pattern, so they always get equal hashes.
                if (FunctionWebhookId != null)
                    hash = hash * 59 + FunctionWebhookId.GetHashCode();
                if (IntegrationName != null)
                    hash = hash * 59 + IntegrationName.GetHashCode();
                if (LocationName != null)
                    hash = hash * 59 + LocationName.GetHashCode();
                if (FunctionName != null)
                    hash = hash * 59 + FunctionName.GetHashCode();
                if (ExpiresAt != null)
                    hash = hash * 59 + ExpiresAt.GetHashCode();
                if (ModificationState != null)
                    hash = hash * 59 + ModificationState.GetHashCode();
                return hash;
            }
        }

        #region Operators

        /// <summary>
        /// Equals
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns>Boolean</returns>
        public static bool operator ==(FunctionWebhookSummaryDTO left, FunctionWebhookSummaryDTO right)
        {
            // The static object.Equals returns true for two nulls and false for one null before
            // calling the virtual Equals(object), so neither operand needs a null check here.
            return Equals(left, right);
        }

        /// <summary>
        /// Not Equals
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns>Boolean</returns>
        public static bool operator !=(FunctionWebhookSummaryDTO left, FunctionWebhookSummaryDTO right)
        {
            // Defined as the exact negation of == so the two operators can never disagree.
            return !Equals(left, right);
        }

        #endregion Operators
    }
}
