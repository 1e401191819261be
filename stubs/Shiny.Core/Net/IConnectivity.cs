// Stands in for Shiny's Shiny.Net.IConnectivity (the network state service).
using System;

namespace Shiny.Net
{
    /// <summary>
    /// The network connectivity of the device.
    /// </summary>
    public interface IConnectivity
    {
        /// <summary>
        /// How far the network reaches now.
        /// </summary>
        NetworkAccess Access { get; }

        /// <summary>
        /// Emits this service each time the network changes.
        /// </summary>
        IObservable<IConnectivity> WhenChanged();
    }
}
