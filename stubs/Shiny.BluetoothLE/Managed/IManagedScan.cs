// Stands in for Shiny.BluetoothLE.Managed's IManagedScan (a scan that keeps a list of what it sees).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Shiny.BluetoothLE.Managed
{
    public interface IManagedScan : IDisposable
    {
        bool IsScanning { get; }

        /// <summary>
        /// The peripherals seen since the scan started, one entry each, kept up to date while
        /// scanning. Entries are only added, so an index stays valid.
        /// </summary>
        IReadOnlyList<ManagedScanResult> Peripherals { get; }

        /// <summary>
        /// Starts scanning; the task completes when the scan is stopped.
        /// </summary>
        Task Start(ScanConfig scanConfig = null);

        void Stop();
    }
}
