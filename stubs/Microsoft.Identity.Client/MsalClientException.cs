// Stands in for MSAL's MsalClientException: a failure on the client's side, e.g. the user
// cancelling the sign-in.
using System;

namespace Microsoft.Identity.Client
{
    public class MsalClientException : MsalException
    {
        public MsalClientException(string errorCode)
            : base(errorCode)
        {
        }

        public MsalClientException(string errorCode, string errorMessage)
            : base(errorCode, errorMessage)
        {
        }

        public MsalClientException(string errorCode, string errorMessage, Exception innerException)
            : base(errorCode, errorMessage, innerException)
        {
        }
    }
}
