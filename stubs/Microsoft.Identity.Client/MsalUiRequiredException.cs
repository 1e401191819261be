// Stands in for MSAL's MsalUiRequiredException: no token can be had without the sign-in page.
using System;

namespace Microsoft.Identity.Client
{
    public class MsalUiRequiredException : MsalServiceException
    {
        public MsalUiRequiredException(string errorCode, string errorMessage)
            : base(errorCode, errorMessage)
        {
        }

        public MsalUiRequiredException(string errorCode, string errorMessage, Exception innerException)
            : base(errorCode, errorMessage, innerException)
        {
        }
    }
}
