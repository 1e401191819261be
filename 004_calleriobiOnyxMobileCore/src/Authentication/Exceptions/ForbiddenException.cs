/*
 * Exception type deriving from AuthenticationException with the standard exception constructors,
 * including the protected serialization one, each passing its arguments straight to the base
 * class.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Authentication;

namespace callerio.biOnyx.Mobile.Core.Authentication.Exceptions
{
    [Serializable]
    public class ForbiddenException : AuthenticationException
    {
        public ForbiddenException()
        {
        }

        public ForbiddenException(string message)
            : base(message)
        {
        }

        public ForbiddenException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected ForbiddenException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
