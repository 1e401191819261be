// Stands in for Shiny.BluetoothLE's IPeripheral (a remote Bluetooth LE device).
using System;
using System.Collections.Generic;

namespace Shiny.BluetoothLE
{
    public interface IPeripheral
    {
        /// <summary>
        /// The identifier of the peripheral as the phone knows it.
        /// </summary>
        string Uuid { get; }

        /// <summary>
        /// The GAP device name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The current MTU of the link, in bytes.
        /// </summary>
        int MtuSize { get; }

        ConnectionState Status { get; }

        /// <summary>
        /// Emits the current state, then every change.
        /// </summary>
        IObservable<ConnectionState> WhenStatusChanged();

        /// <summary>
        /// Starts connecting; watch WhenStatusChanged for the outcome.
        /// </summary>
        void Connect(ConnectionConfig config = null);

        /// <summary>
        /// Drops the link (or stops a pending connection).
        /// </summary>
        void CancelConnection();

        /// <summary>
        /// Whether the link's MTU can be negotiated (Android can, iOS cannot).
        /// </summary>
        bool IsMtuRequestsAvailable();

        /// <summary>
        /// Negotiates the MTU; emits the size agreed on.
        /// </summary>
        IObservable<int> TryRequestMtu(int size);

        /// <summary>
        /// Discovers the GATT services; emits the list once.
        /// </summary>
        IObservable<IList<IGattService>> GetServices();
    }
}
