namespace callerio.biOnyx.Device.DeviceCommunication.Utils
{
    /// <summary>
    /// Compression of a message payload, the first byte of the <see cref="CompressionHeader"/>.
    /// </summary>
    public enum CompressionMethod : byte
    {
        /// <summary>
        /// Payload sent as it is.
        /// </summary>
        None = 0,

        /// <summary>
        /// LZ4 block, fast level.
        /// </summary>
        Lz4 = 1,

        /// <summary>
        /// LZ4 block, high compression level; decoded like <see cref="Lz4"/>.
        /// </summary>
        Lz4Hc = 2,
    }
}
