/*
 * Defines an exception for a system key that cannot be found, with the usual message,
 * inner-exception and serialization constructors, all passing straight to Exception.
 */
using System;

namespace callerio.biOnyx.Mobile.Core.Security.SystemKey
{
    [Serializable]
    public class SystemKeyNotFoundException : Exception
    {
        public SystemKeyNotFoundException()
        {
        }

        public SystemKeyNotFoundException(string message) : base(message)
        {
        }

        public SystemKeyNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Used by binary serialization to rebuild the exception along with the Serializable
        /// attribute; it adds no fields, so the base class restores everything.
        /// </summary>
        protected SystemKeyNotFoundException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
