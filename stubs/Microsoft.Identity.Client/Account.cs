// Stands in for MSAL's account object: an account of the token cache.
namespace Microsoft.Identity.Client
{
    internal sealed class Account : IAccount
    {
        public Account(string username, string environment, AccountId homeAccountId)
        {
            Username = username;
            Environment = environment;
            HomeAccountId = homeAccountId;
        }

        public string Username { get; }

        public string Environment { get; }

        public AccountId HomeAccountId { get; }

        public override string ToString() => Username;
    }
}
