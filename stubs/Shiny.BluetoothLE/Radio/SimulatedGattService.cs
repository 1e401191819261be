// Part of the Shiny.BluetoothLE stand-in: a GATT service of a peripheral on the in-process radio.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Shiny.BluetoothLE.Radio
{
    /// <summary>
    /// Keeps one characteristic per UUID, so a repeated add returns the existing one. Listing fails
    /// with InvalidOperationException unless the peripheral is connected, and otherwise returns a
    /// snapshot list at once.
    /// </summary>
    public class SimulatedGattService : IGattService
    {
        private readonly object gate = new object();
        private readonly List<SimulatedGattCharacteristic> characteristics = new List<SimulatedGattCharacteristic>();
        private readonly SimulatedPeripheral peripheral;

        internal SimulatedGattService(SimulatedPeripheral peripheral, string uuid)
        {
            this.peripheral = peripheral;
            Uuid = BleUuid.Normalize(uuid);
        }

        /// <inheritdoc />
        public IPeripheral Peripheral => peripheral;

        /// <inheritdoc />
        public string Uuid { get; }

        /// <summary>
        /// Adds a characteristic (or returns the one with this UUID).
        /// </summary>
        public SimulatedGattCharacteristic AddCharacteristic(string uuid)
        {
            lock (gate)
            {
                SimulatedGattCharacteristic characteristic = characteristics.FirstOrDefault(c => BleUuid.AreEqual(c.Uuid, uuid));
                if (characteristic == null)
                {
                    characteristic = new SimulatedGattCharacteristic(this, peripheral, uuid);
                    characteristics.Add(characteristic);
                }

                return characteristic;
            }
        }

        /// <inheritdoc />
        public Task<IList<IGattCharacteristic>> GetCharacteristicsAsync(CancellationToken cancelToken = default)
        {
            cancelToken.ThrowIfCancellationRequested();
            if (!peripheral.IsConnected())
            {
                return Task.FromException<IList<IGattCharacteristic>>(new InvalidOperationException($"Peripheral {peripheral.Uuid} is not connected."));
            }

            lock (gate)
            {
                return Task.FromResult<IList<IGattCharacteristic>>(characteristics.Cast<IGattCharacteristic>().ToList());
            }
        }

        internal void DropSubscriptions()
        {
            lock (gate)
            {
                foreach (SimulatedGattCharacteristic characteristic in characteristics)
                {
                    characteristic.DropSubscriptions();
                }
            }
        }
    }
}
