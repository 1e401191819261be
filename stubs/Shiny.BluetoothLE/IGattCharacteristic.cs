// Stands in for Shiny.BluetoothLE's IGattCharacteristic (a GATT characteristic of a connected peripheral).
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Shiny.BluetoothLE
{
    public interface IGattCharacteristic
    {
        IGattService Service { get; }

        string Uuid { get; }

        /// <summary>
        /// Subscribes to notifications (or indications); each one is emitted until the
        /// subscription is disposed.
        /// </summary>
        IObservable<GattCharacteristicResult> Notify(bool useIndicationsIfAvailable = false);

        /// <summary>
        /// Writes the value when subscribed; emits once the write is done.
        /// </summary>
        IObservable<GattCharacteristicResult> Write(byte[] data, bool withResponse = true);

        /// <summary>
        /// Writes the value; completes once the write is done.
        /// </summary>
        Task<GattCharacteristicResult> WriteAsync(byte[] data, bool withResponse = true, CancellationToken cancelToken = default);

        /// <summary>
        /// Reads the value.
        /// </summary>
        Task<GattCharacteristicResult> ReadAsync(CancellationToken cancelToken = default);
    }
}
