/*
 * Declares BLE central operations through Shiny types: starting managed scans and stopping them,
 * where StopScan takes an IManagedScan like the one Scan returns. Adapter toggling and access
 * requests come back as IObservable streams.
 */
using System;
using Shiny;
using Shiny.BluetoothLE;
using Shiny.BluetoothLE.Managed;

namespace callerio.biOnyx.Mobile.Core.Services.BleCentral
{
    public interface IBleCentralService
    {
        bool IsScanning { get; }
        bool CanControlAdapterState { get; }
        void StopScan(IManagedScan managedScan);
        IManagedScan Scan(ScanConfig config = null);

        IObservable<bool> TrySetAdapterState(bool enable);

        IObservable<AccessState> RequestAccess();
    }
}
