namespace callerio.biOnyx.Shared.Models.IoT.Messages
{
    /// <summary>
    /// A command sent to a device through the cloud on a logic channel, answered within the timeout
    /// (milliseconds).
    /// </summary>
    public class QueryMsgCommandDTO
    {
        public int Channel { get; set; }
        public string CommandData { get; set; }
        public int Timeout { get; set; }
    }

    /// <summary>
    /// Kind of message exchanged with a device through the IoT hub.
    /// </summary>
    public enum IoTMessageType
    {
        Unknown = 0,
        CloudApi = 1,
        AccessLog = 2,
        Status = 3,
        SharedDocument = 4,
    }
}
