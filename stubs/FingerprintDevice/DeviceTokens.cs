// Stands in for the fingerprint device's token authority in local mode: it issues the access,
// recovery and invitation tokens (JWTs signed with the device's own secret) and checks the tokens
// the app authenticates its commands with.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FingerprintDevice
{
    internal sealed class DeviceTokens
    {
        public const int AccessToken = 0;
        public const int RecoveryToken = 1;
        public const int InvitationToken = 2;

        /// <summary>
        /// The scope that lets a token administrate the device.
        /// </summary>
        public const int AdminScope = 0;

        /// <summary>
        /// The scope of an administrator the owner invited (with UseAppFunction, as the app's
        /// TokenManager gives it): he issues recovery and invitation tokens within his own scopes.
        /// </summary>
        public const int AdministrateAccessPropertiesScope = 1;

        private static readonly int[] AllScopes = { 0, 1, 2 };

        private readonly DeviceState state;

        public DeviceTokens(DeviceState state)
        {
            this.state = state;
        }

        /// <summary>
        /// The token the app presented, when the device issued it, its signature holds and the app
        /// still allows it; else null. Call under the state's lock.
        /// </summary>
        public IssuedToken Verify(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            string[] parts = value.Split('.');
            if (parts.Length != 3)
            {
                return null;
            }

            byte[] expected = Sign(parts[0] + "." + parts[1]);
            byte[] actual;
            try
            {
                actual = FromBase64Url(parts[2]);
            }
            catch (FormatException)
            {
                return null;
            }

            if (!CryptographicOperations.FixedTimeEquals(expected, actual))
            {
                return null;
            }

            string id = JObject.Parse(Encoding.UTF8.GetString(FromBase64Url(parts[1]))).Value<string>("jti");
            if (id == null || !state.Tokens.TryGetValue(id, out IssuedToken token))
            {
                return null;
            }

            if (state.TokenAllowList != null && !state.TokenAllowList.Contains(id))
            {
                return null;
            }

            return token;
        }

        /// <summary>
        /// Issues a token of the type asked for. Without a calling token only the first access token
        /// of a device nobody owns yet is issued (with every scope unless the app names them); an
        /// access token for a recovery or invitation token carries that token's scopes and uses it
        /// up; recovery and invitation tokens need an administrator's access token (the owner's
        /// with any scopes, an invited administrator's within its own). Call under the
        /// state's lock. Returns the token's value, or the reason it is refused.
        /// </summary>
        public (string Value, IssuedToken Token, string Error) Issue(int tokenType, int[] scopes, Guid? accessId, IssuedToken caller)
        {
            List<int> grantedScopes;
            IssuedToken replaced = null;
            if (caller == null)
            {
                if (tokenType != AccessToken || state.Tokens.Count > 0)
                {
                    return (null, null, "A token is needed to issue this token.");
                }

                grantedScopes = (scopes == null || scopes.Length == 0 ? AllScopes : scopes).Distinct().ToList();
            }
            else if (tokenType == AccessToken)
            {
                if (caller.TokenType == AccessToken || caller.IsUsed)
                {
                    return (null, null, "Only an unused recovery or invitation token is exchanged for an access token.");
                }

                grantedScopes = caller.Scopes.ToList();
                replaced = caller;
            }
            else
            {
                grantedScopes = (scopes ?? Array.Empty<int>()).Distinct().ToList();
                if (caller.TokenType != AccessToken || !(caller.Scopes.Contains(AdminScope)
                    || (caller.Scopes.Contains(AdministrateAccessPropertiesScope) && grantedScopes.All(caller.Scopes.Contains))))
                {
                    return (null, null, "Only an administrator's access token issues recovery and invitation tokens, within its own scopes.");
                }
            }

            var token = new IssuedToken
            {
                Id = Guid.NewGuid().ToString("N"),
                TokenType = tokenType,
                Scopes = grantedScopes,
                AccessId = accessId,
                IssuedAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            };
            state.Tokens[token.Id] = token;
            state.TokenAllowList?.Add(token.Id);
            if (replaced != null)
            {
                replaced.IsUsed = true;
                state.ReplaceTokenList[replaced.Id] = token.Id;
            }

            return (CreateValue(token), token, null);
        }

        /// <summary>
        /// The token as a JWT: issuer (the device's serial number), issue time, id, type, scopes (under
        /// "scope" for a recovery token, "issueScope" for the others, as names), the access id and the
        /// associated devices.
        /// </summary>
        private string CreateValue(IssuedToken token)
        {
            var payload = new JObject
            {
                ["iss"] = state.SerialNumber,
                ["iat"] = token.IssuedAt,
                ["jti"] = token.Id,
                ["tokenType"] = token.TokenType,
                [token.TokenType == RecoveryToken ? "scope" : "issueScope"] = new JArray(token.Scopes.Select(ScopeName)),
                ["assDevs"] = new JArray(state.SerialNumber),
            };
            if (token.AccessId.HasValue)
            {
                payload["accessId"] = token.AccessId.Value.ToString();
            }

            string header = ToBase64Url(Encoding.UTF8.GetBytes(new JObject { ["alg"] = "HS256", ["typ"] = "JWT" }.ToString(Formatting.None)));
            string body = ToBase64Url(Encoding.UTF8.GetBytes(payload.ToString(Formatting.None)));
            return header + "." + body + "." + ToBase64Url(Sign(header + "." + body));
        }

        private static string ScopeName(int scope)
            => Enum.IsDefined(typeof(callerio.biOnyx.Device.DeviceCommunication.CommandsData.IssueToken.IssueScope), scope)
                ? ((callerio.biOnyx.Device.DeviceCommunication.CommandsData.IssueToken.IssueScope)scope).ToString()
                : scope.ToString();

        private byte[] Sign(string text) => HMACSHA256.HashData(state.TokenSecret, Encoding.ASCII.GetBytes(text));

        private static string ToBase64Url(byte[] data) => Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        private static byte[] FromBase64Url(string text)
        {
            string padded = text.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(padded.PadRight(padded.Length + ((4 - (padded.Length % 4)) % 4), '='));
        }
    }
}
