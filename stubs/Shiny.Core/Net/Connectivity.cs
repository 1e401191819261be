// Stands in for Shiny's connectivity implementation: the network of this machine.
namespace Shiny.Net
{
    /// <inheritdoc />
    public class Connectivity : IConnectivity
    {
    }
}
