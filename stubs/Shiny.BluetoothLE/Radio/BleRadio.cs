// Part of the Shiny.BluetoothLE stand-in: the phone's Bluetooth radio, in process. Peripherals
// (device stand-ins) are plugged in with AddPeripheral; the scanner sees what they advertise and
// the app connects to them and uses their GATT characteristics.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Shiny.BluetoothLE.Radio
{
    public class BleRadio
    {
        private readonly object gate = new object();
        private readonly List<SimulatedPeripheral> peripherals = new List<SimulatedPeripheral>();
        private bool isPoweredOn = true;
        private int runningScans;

        /// <summary>
        /// The radio of this process, the one the BleManager registered by UseBleClient uses.
        /// </summary>
        public static BleRadio Current { get; } = new BleRadio();

        /// <summary>
        /// The adapter switch. Switching off drops every link.
        /// </summary>
        public bool IsPoweredOn
        {
            get => isPoweredOn;
            set
            {
                isPoweredOn = value;
                if (!value)
                {
                    foreach (SimulatedPeripheral peripheral in Peripherals)
                    {
                        peripheral.LoseLink();
                    }
                }
            }
        }

        public bool IsScanning => Volatile.Read(ref runningScans) > 0;

        public IReadOnlyList<SimulatedPeripheral> Peripherals
        {
            get
            {
                lock (gate)
                {
                    return peripherals.ToList();
                }
            }
        }

        /// <summary>
        /// Brings a peripheral into range of the phone.
        /// </summary>
        public void AddPeripheral(SimulatedPeripheral peripheral)
        {
            if (peripheral == null)
            {
                throw new ArgumentNullException(nameof(peripheral));
            }

            lock (gate)
            {
                if (!peripherals.Contains(peripheral))
                {
                    peripherals.Add(peripheral);
                }
            }

            peripheral.Radio = this;
        }

        /// <summary>
        /// Takes a peripheral out of range; its link, if any, drops.
        /// </summary>
        public void RemovePeripheral(SimulatedPeripheral peripheral)
        {
            lock (gate)
            {
                peripherals.Remove(peripheral);
            }

            peripheral.LoseLink();
            peripheral.Radio = null;
        }

        internal bool IsInRange(SimulatedPeripheral peripheral)
        {
            lock (gate)
            {
                return isPoweredOn && peripherals.Contains(peripheral);
            }
        }

        internal IEnumerable<SimulatedPeripheral> GetAdvertisingPeripherals()
            => IsPoweredOn ? Peripherals.Where(p => p.IsAdvertising && p.Advertisement != null) : Enumerable.Empty<SimulatedPeripheral>();

        internal void ScanStarted() => Interlocked.Increment(ref runningScans);

        internal void ScanStopped() => Interlocked.Decrement(ref runningScans);
    }
}
