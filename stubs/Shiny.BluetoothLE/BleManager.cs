// Stands in for Shiny.BluetoothLE's BLE manager (the phone's central), over the in-process radio.
using System;
using System.Reactive.Linq;
using Shiny.BluetoothLE.Managed;
using Shiny.BluetoothLE.Radio;

namespace Shiny.BluetoothLE
{
    /// <inheritdoc />
    public class BleManager : IBleManager
    {
        private readonly BleRadio radio;

        public BleManager()
            : this(BleRadio.Current)
        {
        }

        public BleManager(BleRadio radio)
        {
            this.radio = radio ?? throw new ArgumentNullException(nameof(radio));
        }

        /// <inheritdoc />
        public bool IsScanning => radio.IsScanning;

        /// <inheritdoc />
        public bool CanControlAdapterState() => true;

        /// <inheritdoc />
        public IObservable<bool> TrySetAdapterState(bool enable)
            => Observable.Defer(() =>
            {
                radio.IsPoweredOn = enable;
                // Always reports success, whatever a real Shiny adapter change would return.
                return Observable.Return(true);
            });

        /// <inheritdoc />
        public IObservable<AccessState> RequestAccess()
            => Observable.Defer(() => Observable.Return(radio.IsPoweredOn ? AccessState.Available : AccessState.Disabled));

        /// <inheritdoc />
        public IManagedScan CreateManagedScanner() => new ManagedScan(radio);
    }
}
