// Stands in for MSAL's MsalError: the error codes the stand-in raises.
namespace Microsoft.Identity.Client
{
    public static class MsalError
    {
        public const string AuthenticationCanceledError = "authentication_canceled";

        public const string NoTokensFoundError = "no_tokens_found";

        public const string UserNullError = "user_null";
    }
}
