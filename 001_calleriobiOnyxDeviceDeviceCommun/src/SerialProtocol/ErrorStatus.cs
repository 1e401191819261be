namespace callerio.biOnyx.Device.DeviceCommunication.SerialProtocol
{
    /// <summary>
    /// Status of a received datagram, written as a ushort on the link (see Datagram.ToErrorStatus).
    /// </summary>
    public enum ErrorStatus : ushort
    {
        Success = 0,
        UnknownCommand = 1,
        UnknownVersion = 2,
        InvalidLength = 3,
        InvalidFormat = 4,
        InvalidCrc = 5,
        InvalidSessionId = 6,
        ErrorParsePayload = 7,
    }

    /// <summary>
    /// Result of decoding a datagram, compared by value with <see cref="ErrorStatus"/>.
    /// </summary>
    public enum DatagramError : ushort
    {
        NONE = ErrorStatus.Success,
    }
}
