using callerio.biOnyx.Device.DeviceCommunication.Clients;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.IoT.Messages;
using Shiny.BluetoothLE;

namespace callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection
{
    /// <summary>
    /// Wireless is the first member, so it is the default value of an uninitialised field.
    /// </summary>
    public enum ConnectionType
    {
        Wireless,
        Wired
    }
}
