// Stands in for Shiny.BluetoothLE's ConnectionConfig (options of a connection request).
namespace Shiny.BluetoothLE
{
    public class ConnectionConfig
    {
        /// <summary>
        /// Reconnect by itself when the link drops.
        /// </summary>
        public bool AutoConnect { get; set; } = true;

        public ConnectionPriority AndroidConnectionPriority { get; set; } = ConnectionPriority.Normal;
    }
}
