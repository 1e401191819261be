// Stands in for Xamarin.Essentials' WebAuthenticatorOptions (where a web sign-in starts and ends).
using System;

namespace Xamarin.Essentials
{
    public class WebAuthenticatorOptions
    {
        /// <summary>
        /// The page the sign-in starts at.
        /// </summary>
        public Uri Url { get; set; }

        /// <summary>
        /// The address the sign-in returns to with its result.
        /// </summary>
        public Uri CallbackUrl { get; set; }
    }
}
