// Stands in for MSAL's MsalServiceException: a failure reported by the sign-in service.
using System;

namespace Microsoft.Identity.Client
{
    public class MsalServiceException : MsalException
    {
        public MsalServiceException(string errorCode, string errorMessage)
            : base(errorCode, errorMessage)
        {
        }

        public MsalServiceException(string errorCode, string errorMessage, Exception innerException)
            : base(errorCode, errorMessage, innerException)
        {
        }
    }
}
