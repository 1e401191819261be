using System;

namespace callerio.biOnyx.Shared.Models.DTO.SystemKeyRecovery
{
    /// <summary>
    /// A system key recovery that did not end in a usable key; <see cref="Status"/> tells why.
    /// </summary>
    public class KeyRecoveryException : Exception
    {
        public KeyRecoveryException(string message, KeyRecoveryResultStatus status)
            : base(message)
        {
            Status = status;
        }

        public KeyRecoveryException(string message, KeyRecoveryResultStatus status, Exception innerException)
            : base(message, innerException)
        {
            Status = status;
        }

        public KeyRecoveryResultStatus Status { get; }
    }
}
