namespace callerio.biOnyx.Device.DeviceCommunication.SerialProtocol
{
    /// <summary>
    /// Steps of setting up a link to a device, named by the channel a connection is on while in
    /// that step (compared with <see cref="LogicConnection.Cmd"/>).
    /// </summary>
    public static class ProtocolCommands
    {
        /// <summary>
        /// Identification: the device answers on its diagnostics interface only.
        /// </summary>
        public const LogicChannelType IDENT = LogicChannelType.DiagnosticInterface;

        /// <summary>
        /// The PKI session is open: commands go on the encrypted JSON-RPC channel.
        /// </summary>
        public const LogicChannelType PKI_OPEN = LogicChannelType.JsonRpcToSlaveServerSecure;
    }
}
