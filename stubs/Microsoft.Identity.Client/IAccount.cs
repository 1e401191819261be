// Stands in for MSAL's IAccount: a signed-in account in the token cache.
namespace Microsoft.Identity.Client
{
    public interface IAccount
    {
        string Username { get; }

        string Environment { get; }

        AccountId HomeAccountId { get; }
    }
}
