// Stands in for Plugin.Fingerprint's authentication result (the outcome of the prompt).
namespace Plugin.Fingerprint.Abstractions
{
    public class AuthenticationResult
    {
        public bool Authenticated { get; set; }
    }
}
