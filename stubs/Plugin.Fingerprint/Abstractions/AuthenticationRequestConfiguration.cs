// Stands in for Plugin.Fingerprint's AuthenticationRequestConfiguration (the text and options of the prompt).
namespace Plugin.Fingerprint.Abstractions
{
    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string title, string reason)
        {
            Title = title;
            Reason = reason;
        }

        public string Title { get; }

        public string Reason { get; }

        /// <summary>
        /// Lets the device PIN or passcode stand in for biometrics.
        /// </summary>
        public bool AllowAlternativeAuthentication { get; set; }
    }
}
