/*
 * Holds the three backend URIs, checks that they are usable and derives a region name from the
 * account-management URI.
 */
using System;

namespace callerio.biOnyx.Mobile.Core.Environment
{
    public class DataAccessConfiguration
    {
        public Uri ApplicationApiBackendUri { get; set; }
        public Uri AccountManagementUri { get; set; }
        public Uri ProfileImageStorageBaseUrl { get; set; }

        /// <summary>
        /// Checks every URI instead of returning early, so the result is false if any one is null
        /// or malformed. Relative URIs also pass because RelativeOrAbsolute is used.
        /// </summary>
        public bool IsValidConfiguration()
        {
            var result = true;

            if (ApplicationApiBackendUri == null || !Uri.IsWellFormedUriString(ApplicationApiBackendUri.ToString(), UriKind.RelativeOrAbsolute))
            {
                result = false;
            }

            if (AccountManagementUri == null || !Uri.IsWellFormedUriString(AccountManagementUri.ToString(), UriKind.RelativeOrAbsolute))
            {
                result = false;
            }

            if (ProfileImageStorageBaseUrl == null || !Uri.IsWellFormedUriString(ProfileImageStorageBaseUrl.ToString(), UriKind.RelativeOrAbsolute))
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Tests substrings in this order and returns the first match, so a URI containing
        /// bionyx-test yields "test". Anything unmatched yields "prod". AccountManagementUri must
        /// be non-null here.
        /// </summary>
        public string GetRegion()
        {
            if (AccountManagementUri.ToString().Contains("bionyx-dev")) return "dev";
            if (AccountManagementUri.ToString().Contains("bionyx-test")) return "test";
            if (AccountManagementUri.ToString().Contains("bionyx-ft")) return "ft";
            if (AccountManagementUri.ToString().Contains("bionyx-preprod")) return "preprod";
            return "prod";
        }
    }
}
