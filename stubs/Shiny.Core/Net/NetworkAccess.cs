// Stands in for Shiny's Shiny.Net.NetworkAccess (how far the network reaches).
namespace Shiny.Net
{
    public enum NetworkAccess
    {
        Unknown = 0,
        None,
        Internet
    }
}
