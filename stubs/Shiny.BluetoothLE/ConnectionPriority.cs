// Stands in for Shiny.BluetoothLE's ConnectionPriority (the Android connection interval request).
namespace Shiny.BluetoothLE
{
    public enum ConnectionPriority
    {
        Normal = 0,
        LowPower
    }
}
