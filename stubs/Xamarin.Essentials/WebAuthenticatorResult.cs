// Stands in for Xamarin.Essentials' WebAuthenticatorResult (the parameters a web sign-in returns
// with in its callback address).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Xamarin.Essentials
{
    public class WebAuthenticatorResult
    {
        public WebAuthenticatorResult(IDictionary<string, string> properties)
        {
            Properties = properties ?? new Dictionary<string, string>();
            Timestamp = DateTimeOffset.UtcNow;
        }

        public DateTimeOffset Timestamp { get; }

        public IDictionary<string, string> Properties { get; }

        public string AccessToken => Get("access_token");

        public string RefreshToken => Get("refresh_token");

        /// <summary>
        /// When the access token expires (from "expires_in", in seconds after the result came).
        /// </summary>
        public DateTimeOffset? ExpiresIn
            => long.TryParse(Get("expires_in"), NumberStyles.Integer, CultureInfo.InvariantCulture, out long seconds)
                ? Timestamp.AddSeconds(seconds)
                : null;

        private string Get(string key) => Properties.TryGetValue(key, out string value) ? value : null;
    }
}
