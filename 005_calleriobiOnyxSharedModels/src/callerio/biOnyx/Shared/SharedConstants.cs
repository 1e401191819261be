using System;
using System.Collections.Generic;

namespace callerio.biOnyx.Shared
{
    /// <summary>
    /// Constants shared by the cloud, the app and the web clients.
    /// </summary>
    public static class SharedConstants
    {
        public static class General
        {
            /// <summary>
            /// Languages that texts and notifications are provided in; others fall back to "en".
            /// </summary>
            public static readonly IReadOnlyCollection<string> SupportedLanguages = new[] { "en", "de", "fr", "it", "nl", "es" };
        }

        /// <summary>
        /// Names of the SignalR hub methods the cloud calls on the app.
        /// </summary>
        public static class SignalRMethodNames
        {
            public const string EnrollmentNotification = "EnrollmentNotification";
            public const string EnrollmentCompleted = "EnrollmentCompleted";
            public const string EnrollmentFailed = "EnrollmentFailed";
        }

        public static class ThirdParty
        {
            /// <summary>
            /// The moment against which an expiry is compared: now, in UTC.
            /// </summary>
            public static DateTime IsExpiredCompareValue => DateTime.UtcNow;

            /// <summary>
            /// An expiry closer than this counts as expiring soon.
            /// </summary>
            public static readonly TimeSpan ExpiresSoonCompareValue = TimeSpan.FromDays(7);
        }
    }
}
