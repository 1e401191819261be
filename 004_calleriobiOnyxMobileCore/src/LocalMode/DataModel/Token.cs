/*
 * Holds a JWT-style token string with its identifier and type, checks them through data-annotation
 * attributes, reads claims from the token payload, and converts the token to and from a compact
 * Base64 string. Serializing writes a MessagePack array of the type, the value with header and
 * payload Base64Url-decoded, and the identifier. The identifier is left empty when it equals the
 * jti claim. The result is then Deflate-compressed and Base64-encoded. Deserializing runs these
 * steps backwards and must set Value before TokenId, because restoring the identifier reads jti
 * from Value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.IssueToken;
using callerio.biOnyx.Mobile.Core.LocalMode.Datamodel.Base.Attributes;
using callerio.biOnyx.Shared.Helpers;
using MessagePack;
using KeyAttribute = MessagePack.KeyAttribute;

namespace callerio.biOnyx.Mobile.Core.LocalMode.DataModel
{
    [MessagePackObject]
    public sealed class Token : IEquatable<Token>
    {

        /// <summary>
        /// Puts the generated resolver ahead of the standard one, so Token, TokenType and
        /// IEnumerable&lt;string&gt; use the formatters it supplies and every other type falls
        /// through.
        /// </summary>
        private static readonly MessagePackSerializerOptions MessagePackOptions = MessagePackSerializerOptions.Standard
            .WithResolver(MessagePack.Resolvers.CompositeResolver.Create(MessagePack.Resolvers.GeneratedResolver.Instance, MessagePack.Resolvers.StandardResolver.Instance));

        [Required]
        [StringLength(maximumLength: 128, MinimumLength = 1)]
        [IgnoreMember]
        public string TokenId { get; set; }

        [Required]
        [NotDefaultValue(typeof(TokenType))]
        [MustBeDefined(typeof(TokenType))]
        [Key(0)]
        public TokenType TokenType { get; set; }

        [Required]
        [StringLength(maximumLength: 4096, MinimumLength = 1)]
        [IgnoreMember]
        public string Value { get; set; }

        [Key(1)]
        public IEnumerable<string> ValueCompressed
        {
            [MethodImpl(MethodImplOptions.NoOptimization)]
            get
            {
                // Value must contain at least one dot; with no dot the split yields a single
                // segment, and indexing segment 1 throws.
                var tokenSplit = this.Value.Split('.');

                // Only the first two segments are decoded to plain text; any later segment stays
                // as it is.
                tokenSplit[0] = Microsoft.IdentityModel.Tokens.Base64UrlEncoder.Decode(tokenSplit[0]);
                tokenSplit[1] = Microsoft.IdentityModel.Tokens.Base64UrlEncoder.Decode(tokenSplit[1]);

                return tokenSplit;
            }
            [MethodImpl(MethodImplOptions.NoOptimization)]
            set
            {
                // Each segment but the last is Base64Url-encoded and followed by a dot, and the
                // last is appended raw, so segments A, B, C become enc(A).enc(B).C, which reverses
                // the getter for a three-part token.
                this.Value = "";
                foreach (var token in value)
                {
                    if (token != value.Last())
                    {
                        this.Value += Microsoft.IdentityModel.Tokens.Base64UrlEncoder.Encode(token) + ".";
                    }
                    else
                    {
                        this.Value += token;
                    }
                }
            }
        }

        [Key(2)]
        public string TokenIdCompressed
        {
            [MethodImpl(MethodImplOptions.NoOptimization)]
            get
            {
                // Stores an empty string when the identifier equals the jti claim, so the same
                // text isn't serialized twice; this getter parses Value, which must already hold a
                // token.
                if (this.TokenId == this.GetJti())
                    return "";
                return this.TokenId;
            }
            [MethodImpl(MethodImplOptions.NoOptimization)]
            set
            {
                // Null or empty means the identifier was omitted, so it is recovered from jti;
                // Value must be set first or GetJti has no token to read.
                if (string.IsNullOrEmpty(value))
                    this.TokenId = this.GetJti();
                else
                    this.TokenId = value;
            }
        }


        public static Token DeserializeToken(string tokenSerialized)
        {
            // Reverses Serialize by Base64-decoding, inflating, then MessagePack-deserializing;
            // malformed input throws from whichever step fails.
            return MessagePack.MessagePackSerializer.Deserialize<Token>(CompressionHelper.DeflateUncompress(Convert.FromBase64String(tokenSerialized)), MessagePackOptions);
        }

        public string Serialize()
        {
            return Convert.ToBase64String(CompressionHelper.DeflateCompress(MessagePack.MessagePackSerializer.Serialize(this, MessagePackOptions)));
        }

        public Token()
        {
            TokenId = "";
            Value = "";
        }

        public Token(string tokenId)
        {
            this.TokenId = tokenId;
            this.Value = string.Empty;
        }

        public bool Equals(Token other)
        {
            if (other is null) return false;

            // Equality and hashing use only TokenId, so tokens with the same identifier but
            // different values or types are equal.
            return Equals(this.TokenId, other.TokenId);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            return obj is Token token && this.Equals(token);
        }


        public override int GetHashCode()
        {
            return this.TokenId?.GetHashCode() ?? 0;
        }

        public void Validate()
        {
            // Passing true checks every property attribute, including the length and enum rules
            // and not just Required, and throws a ValidationException on the first failure.
            Validator.ValidateObject(this, new ValidationContext(this), true);
        }

        public ISet<IssueScope> GetScopes()
        {
            // Type value 1 keeps its scopes under scope and every other type under issueScope;
            // Single throws if the chosen claim is absent.
            var key = this.TokenType == (TokenType)1 ? "scope" : "issueScope";

            var scopes = new JwtSecurityToken(this.Value).Payload.Single(x => x.Key == key)
                .Value;

            // The claim is cast to a JSON element and read as an array, and each entry is parsed
            // by name into IssueScope; an unknown name throws, and repeated names collapse into
            // one set entry.
            return ((JsonElement)scopes).EnumerateArray()
                .Cast<object>()
                .Select(x => Enum.Parse<IssueScope>(x?.ToString()))
                .ToHashSet();
        }

        public string? GetIss()
        {
            var key = "iss";

            return (string)new JwtSecurityToken(this.Value).Payload.Single(x => x.Key == key)
                .Value;
        }

        public long GetIat()
        {
            var key = "iat";

            return (long)new JwtSecurityToken(this.Value).Payload.Single(x => x.Key == key)
                .Value;
        }

        public string? GetJti()
        {
            var key = "jti";

            return (string)new JwtSecurityToken(this.Value).Payload.Single(x => x.Key == key)
                .Value;
        }

        public Guid? GetClaimAccessId()
        {
            var key = "accessId";
            var claims = new JwtSecurityToken(this.Value).Payload;
            // Returns null rather than throwing when the claim is absent, isn't a string, or isn't
            // a parseable Guid.
            if (!claims.ContainsKey(key)) return null;

            var encodedAccessId = claims.SingleOrDefault(x => x.Key == key);

            if (encodedAccessId.Value is not string) return null;

            if (!Guid.TryParse(
                (string)encodedAccessId.Value, out var accessId))
                return null;

            return accessId;
        }

        public IEnumerable<string>? GetAssDevs()
        {
            var key = "assDevs";

            // The claim's text form is read as a JSON string list; a missing claim and an empty
            // list both give null.
            if (!new JwtSecurityToken(this.Value).Payload.TryGetValue(key, out var list)) return null;

            var str =
                JsonSerializer.Deserialize<List<string>>(list.ToString());

            if (str == null || str.Count == 0) return null;
            return str;
        }

        public bool IsTokenOlderThan24Hours()
        {
            const long twentyFourHoursInSeconds = 24 * 60 * 60;

            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

            var iat = this.GetIat();

            // The comparison is strictly greater: with iat 1000 the limit is 87400, so a now of
            // 87400 gives false and 87401 gives true.
            return now > (iat + twentyFourHoursInSeconds);
        }
    }
}
