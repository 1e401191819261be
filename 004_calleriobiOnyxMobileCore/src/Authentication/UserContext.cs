using System;

namespace callerio.biOnyx.Mobile.Core.Authentication
{
    /// <summary>
    /// The user info decoded from the JWT. See
    /// <a href="https://docs.microsoft.com/azure/active-directory-b2c/active-directory-b2c-reference-tokens#jwts-containing-claims">the JWT schema</a>.
    /// This class just maps a subset.
    /// </summary>
    public class UserContext
    {
        /// <summary>
        /// Set last in ApplyResult, after the claims have been mapped.
        /// </summary>
        public string AccessToken { get; set; }

        /// <summary>
        /// User's Id
        /// </summary>
        public Guid? UserObjectId { get; internal set; }

        /// <summary>
        /// User's name
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Token expiration time, in UTC.
        /// </summary>
        public DateTime TokenExpirationUtc { get; internal set; }
    }
}
