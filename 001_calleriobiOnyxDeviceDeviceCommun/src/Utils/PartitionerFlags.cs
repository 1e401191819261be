using System;

namespace callerio.biOnyx.Device.DeviceCommunication.Utils
{
    /// <summary>
    /// Flags byte of the <see cref="PartitionerHeader"/>.
    /// </summary>
    [Flags]
    public enum PartitionerFlags : byte
    {
        /// <summary>
        /// Middle or end packet of a message in session 0.
        /// </summary>
        None = 0x00,

        /// <summary>
        /// First packet of a message.
        /// </summary>
        StartBit = 0x01,

        /// <summary>
        /// Set on every packet of a message in session 1; the session alternates from message to
        /// message, so a packet of another message cannot be joined in.
        /// </summary>
        SessionBit = 0x02,

        /// <summary>
        /// First packet of a message in session 1.
        /// </summary>
        Session1Start = StartBit | SessionBit,
    }
}
