// Stands in for Shiny's Shiny.Net.IConnectivity (the network state service); the project only
// hands it to its view models.
namespace Shiny.Net
{
    /// <summary>
    /// The network connectivity of the device.
    /// </summary>
    public interface IConnectivity
    {
    }
}
