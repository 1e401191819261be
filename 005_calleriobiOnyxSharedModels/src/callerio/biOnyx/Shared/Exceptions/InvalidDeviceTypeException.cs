using System;

namespace callerio.biOnyx.Shared.Exceptions
{
    /// <summary>
    /// A device was given for an operation its device type does not support.
    /// </summary>
    public class InvalidDeviceTypeException : Exception
    {
        public InvalidDeviceTypeException() { }
        public InvalidDeviceTypeException(string message) : base(message) { }
        public InvalidDeviceTypeException(string message, Exception inner) : base(message, inner) { }
    }
}
