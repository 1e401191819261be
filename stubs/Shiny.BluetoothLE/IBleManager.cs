// Stands in for Shiny.BluetoothLE's IBleManager (the phone's Bluetooth LE central).
using System;
using Shiny.BluetoothLE.Managed;

namespace Shiny.BluetoothLE
{
    public interface IBleManager
    {
        /// <summary>
        /// True while a scan is running.
        /// </summary>
        bool IsScanning { get; }

        /// <summary>
        /// Whether the app may switch the adapter on and off.
        /// </summary>
        bool CanControlAdapterState();

        /// <summary>
        /// Switches the adapter; emits whether the switch was done.
        /// </summary>
        IObservable<bool> TrySetAdapterState(bool enable);

        /// <summary>
        /// Asks for access to Bluetooth; emits Available when the adapter is on and usable.
        /// </summary>
        IObservable<AccessState> RequestAccess();

        /// <summary>
        /// Creates a scanner that collects the peripherals it sees in its Peripherals list.
        /// </summary>
        IManagedScan CreateManagedScanner();
    }
}
