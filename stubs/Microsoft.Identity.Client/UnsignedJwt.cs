// Part of the stand-in for the B2C sign-in service: the tokens it issues are unsigned JWTs
// ("alg": "none"), which the app reads without checking a signature.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;

namespace Microsoft.Identity.Client
{
    internal static class UnsignedJwt
    {
        public static string Create(IDictionary<string, object> claims)
        {
            string header = Encode(JsonSerializer.SerializeToUtf8Bytes(new Dictionary<string, string> { ["alg"] = "none", ["typ"] = "JWT" }));
            string payload = Encode(JsonSerializer.SerializeToUtf8Bytes(claims));
            return header + "." + payload + ".";
        }

        private static string Encode(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
