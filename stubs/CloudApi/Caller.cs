// Stands in for the cloud API's authentication: the caller is the user whose object id ("oid",
// else "sub") the bearer token carries. The tokens come from the sign-in stand-in and are
// unsigned, so nothing is verified beyond their form and expiry.
using System;
using System.Text;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace CloudApi
{
    public static class Caller
    {
        public static Guid? ObjectIdOf(HttpContext context)
        {
            string header = context.Request.Headers.Authorization.ToString();
            if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            JObject claims = ClaimsOf(header.Substring("Bearer ".Length).Trim());
            if (claims == null)
            {
                return null;
            }

            long? expires = (long?)claims["exp"];
            if (expires.HasValue && DateTimeOffset.FromUnixTimeSeconds(expires.Value) < DateTimeOffset.UtcNow)
            {
                return null;
            }

            string objectId = (string)claims["oid"] ?? (string)claims["sub"];
            return Guid.TryParse(objectId, out Guid id) ? id : null;
        }

        /// <summary>
        /// The caller's e-mail address: the first of the token's "emails" claim.
        /// </summary>
        public static string EmailOf(HttpContext context)
        {
            JObject claims = ClaimsOf(context.Request.Headers.Authorization.ToString().Substring("Bearer ".Length).Trim());
            return (string)claims?["emails"]?.First ?? (string)claims?["email"];
        }

        /// <summary>
        /// The caller's display name ("name" claim).
        /// </summary>
        public static string NameOf(HttpContext context)
        {
            JObject claims = ClaimsOf(context.Request.Headers.Authorization.ToString().Substring("Bearer ".Length).Trim());
            return (string)claims?["name"];
        }

        private static JObject ClaimsOf(string token)
        {
            string[] parts = token.Split('.');
            if (parts.Length != 3)
            {
                return null;
            }

            try
            {
                string payload = parts[1].Replace('-', '+').Replace('_', '/');
                payload = payload.PadRight(payload.Length + ((4 - (payload.Length % 4)) % 4), '=');
                return JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
            }
            catch (FormatException)
            {
                return null;
            }
            catch (Newtonsoft.Json.JsonReaderException)
            {
                return null;
            }
        }
    }
}
