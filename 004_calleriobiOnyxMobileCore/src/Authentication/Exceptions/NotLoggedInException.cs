using System;
using System.Security.Authentication;

namespace callerio.biOnyx.Mobile.Core.Authentication.Exceptions
{
    /// <summary>
    /// No user is signed in, so there is no user context to work with.
    /// </summary>
    [Serializable]
    public class NotLoggedInException : AuthenticationException
    {
        public NotLoggedInException()
        {
        }

        public NotLoggedInException(string message)
            : base(message)
        {
        }

        public NotLoggedInException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
