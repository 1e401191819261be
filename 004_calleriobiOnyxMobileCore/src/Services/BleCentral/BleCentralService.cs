/*
 * Wraps Shiny's IBleManager for scanning, adapter control and access requests. The manager is not
 * resolved from ShinyHost until the first member needs it. Every member then uses that one
 * instance.
 */
using System;
using System.Reactive.Linq;
using Shiny;
using Shiny.BluetoothLE;
using Shiny.BluetoothLE.Managed;

namespace callerio.biOnyx.Mobile.Core.Services.BleCentral
{
    /// <inheritdoc />
    public class BleCentralService : IBleCentralService
    {
        /// <summary>
        /// Lazy with the default thread-safety mode runs ResolveBleManager at most once, on first
        /// access to Value.
        /// </summary>
        private readonly Lazy<IBleManager> bleManager;

        /// <inheritdoc />
        public BleCentralService()
        {
            bleManager = new Lazy<IBleManager>(ResolveBleManager);
        }

        private IBleManager ResolveBleManager()
        {
            var bleManager = ShinyHost.Resolve<IBleManager>();
            return bleManager;
        }

        /// <inheritdoc/>
        public bool IsScanning => bleManager.Value.IsScanning;

        /// <inheritdoc/>
        public bool CanControlAdapterState
        {
            get
            {
                bool canControlAdapterState = bleManager.Value.CanControlAdapterState();
                return canControlAdapterState;
            }
        }

        /// <inheritdoc/>
        public IManagedScan Scan(ScanConfig? config = null)
        {
            // Each call creates a new managed scanner; end it by passing that same object to
            // StopScan.
            IManagedScan managedScanner = bleManager.Value.CreateManagedScanner();
            return managedScanner;
        }

        /// <inheritdoc/>
        public void StopScan(IManagedScan? managedScan)
        {
            // A null scanner is ignored, so StopScan can be called before any scan was created.
            managedScan?.Stop();
        }

        /// <inheritdoc/>
        public IObservable<bool> TrySetAdapterState(bool enable)
        {
            return bleManager.Value.TrySetAdapterState(enable);
        }

        /// <inheritdoc />
        public IObservable<AccessState> RequestAccess()
        {
            return bleManager.Value.RequestAccess();
        }
    }
}
