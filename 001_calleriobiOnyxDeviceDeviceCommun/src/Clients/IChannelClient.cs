/*
 * Exposes the ICommunication link that a channel client works over.
 */
namespace callerio.biOnyx.Device.DeviceCommunication.Clients {
    internal interface IChannelClient {
        ICommunication LogicConnection { get; }
    }
}
