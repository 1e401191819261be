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
        Wired,

        /// <summary>
        /// The names the scan parsers and onboarding pages give the same two links: a device that
        /// is put on the network over Bluetooth (Wi-Fi credentials are sent to it) is wireless; a
        /// device on a cable is wired, and the onboarding wizard takes it (as Wifi) straight to
        /// the network connect page without a Wi-Fi scan.
        /// </summary>
        AdHocWifi = Wireless,
        BlueLan = Wireless,
        Bluetooth = Wireless,
        Ethernet = Wired,
        Wifi = Wired
    }
}
