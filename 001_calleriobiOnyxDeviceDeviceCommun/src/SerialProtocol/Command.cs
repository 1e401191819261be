namespace callerio.biOnyx.Device.DeviceCommunication.SerialProtocol
{
    /// <summary>
    /// Command field of a serial protocol datagram, written as a ushort on the link.
    /// </summary>
    public enum Command : ushort
    {
        /// <summary>
        /// Sets the session id; payload: last received and last sent session id.
        /// </summary>
        SessionIdSet = 0x100,

        /// <summary>
        /// Data datagram; payload: the user data.
        /// </summary>
        DataSend = 0x101,

        /// <summary>
        /// Acknowledge of a data datagram; payload: the status.
        /// </summary>
        DataAck = 0x102,

        /// <summary>
        /// Not acknowledge of a data datagram; payload: the status.
        /// </summary>
        DataNack = 0x103,

        /// <summary>
        /// Reports a rejected datagram; payload: its length, command, version and the error.
        /// </summary>
        Faulty = 0x104,
    }
}
