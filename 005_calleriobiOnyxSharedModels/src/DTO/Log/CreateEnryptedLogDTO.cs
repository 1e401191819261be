/*
 * Holds an encrypted log upload: its type, the encrypted text and the id of the sending device.
 */
using System;

namespace callerio.biOnyx.Shared.Models.DTO.Log
{
    [Serializable]
    public class CreateEnryptedLogDTO
    {
        public LogType Type { get; set; }
        public string? EncryptedLog { get; set; }
        public string? DeviceId { get; set; }

        public enum LogType
        {
            /// <summary>
            /// The explicit value 10 fixes the number that is stored or sent for this log type.
            /// </summary>
            AccessLog = 10
        }
    }
}
