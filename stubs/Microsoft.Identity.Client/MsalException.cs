// Stands in for MSAL's MsalException: a sign-in failure with its error code.
using System;

namespace Microsoft.Identity.Client
{
    public class MsalException : Exception
    {
        public MsalException()
        {
        }

        public MsalException(string errorCode)
        {
            ErrorCode = errorCode;
        }

        public MsalException(string errorCode, string errorMessage)
            : base(errorMessage)
        {
            ErrorCode = errorCode;
        }

        public MsalException(string errorCode, string errorMessage, Exception innerException)
            : base(errorMessage, innerException)
        {
            ErrorCode = errorCode;
        }

        public string ErrorCode { get; }
    }
}
