/*
 * Holds one token-list entry, a token id and its scopes, mapped to the JSON keys "jti" and
 * "scope", and compares entries by id and by the set of scopes.
 */
#nullable enable

using Newtonsoft.Json;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.IssueToken;
using System;
using System.Linq;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.UpdateTokenList
{
    public sealed class ReEvalutionListEntry : IEquatable<ReEvalutionListEntry>
    {
        [JsonProperty(PropertyName = "jti")]
        public string TokenId { get; set; }

        [JsonProperty(PropertyName = "scope")]
        public IssueScope[] Scopes { get; set; }

        public bool Equals(ReEvalutionListEntry other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Scopes are compared as sets, so order and repeats are ignored: [A, B, A] equals [B,
            // A].
            return TokenId == other.TokenId && Scopes.ToHashSet().SetEquals(other.Scopes);
        }

        public override bool Equals(object? obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((ReEvalutionListEntry)obj);
        }

        public override int GetHashCode()
        {
            // Hashing only the id keeps equal entries in the same bucket, since equal entries must
            // share a TokenId.
            return HashCode.Combine(TokenId);
        }
    }
}
