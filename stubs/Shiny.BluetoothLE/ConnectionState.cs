// Stands in for Shiny.BluetoothLE's ConnectionState (the link state of a peripheral).
namespace Shiny.BluetoothLE
{
    public enum ConnectionState
    {
        Disconnected = 0,
        Connecting,
        Connected,
        Disconnecting
    }
}
