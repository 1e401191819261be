using System;

namespace callerio.biOnyx.Shared.Exceptions
{
    /// <summary>
    /// The requested resource does not exist (HTTP 404).
    /// </summary>
    public class NotFoundException : Exception
    {
        public NotFoundException() { }
        public NotFoundException(string message) : base(message) { }
        public NotFoundException(string message, Exception inner) : base(message, inner) { }
    }
}
