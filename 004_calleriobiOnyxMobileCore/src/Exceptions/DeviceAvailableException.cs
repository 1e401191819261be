using System;

namespace callerio.biOnyx.Mobile.Core.Exceptions
{
    /// <summary>
    /// A device that an action is meant for is not available to take it.
    /// </summary>
    [Serializable]
    public class DeviceAvailableException : Exception
    {
        public DeviceAvailableException()
        {
        }

        public DeviceAvailableException(string message)
            : base(message)
        {
        }

        public DeviceAvailableException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
