// Stands in for the fingerprint device's Bluetooth serial link: the app's writes to the write
// characteristic come in, and what the device sends goes out as notifications of the notify
// characteristic, cut to the link's MTU.
using System;
using System.Threading;
using System.Threading.Tasks;
using callerio.biOnyx.Device.DeviceCommunication;
using callerio.biOnyx.Device.DeviceCommunication.SerialProtocol;
using Shiny.BluetoothLE;
using Shiny.BluetoothLE.Radio;

namespace FingerprintDevice
{
    internal sealed class GattLink : IStreamInterface
    {
        /// <summary>
        /// The ATT header a notification loses from the MTU.
        /// </summary>
        private const int AttHeaderSize = 3;

        private readonly SimulatedPeripheral peripheral;
        private readonly SimulatedGattCharacteristic writeCharacteristic;
        private readonly SimulatedGattCharacteristic notifyCharacteristic;
        private bool disposed;

        public GattLink(SimulatedPeripheral peripheral, SimulatedGattCharacteristic writeCharacteristic, SimulatedGattCharacteristic notifyCharacteristic)
        {
            this.peripheral = peripheral;
            this.writeCharacteristic = writeCharacteristic;
            this.notifyCharacteristic = notifyCharacteristic;
            writeCharacteristic.WriteReceived += OnWriteReceived;
        }

        public event EventHandler<DataReceivedEventArgs> DataReceivedHandler;

        public bool SendData(byte[] data)
        {
            if (disposed || !peripheral.IsConnected())
            {
                return false;
            }

            int size = Math.Max(20, peripheral.MtuSize - AttHeaderSize);
            for (int offset = 0; offset < data.Length; offset += size)
            {
                notifyCharacteristic.SendNotification(data.AsSpan(offset, Math.Min(size, data.Length - offset)).ToArray());
            }

            return true;
        }

        public Task<bool> SendDataAsync(byte[] data, CancellationToken token = default) => Task.FromResult(SendData(data));

        /// <summary>
        /// The link is up when the app has connected; nothing to do.
        /// </summary>
        public Task ConnectAsync() => Task.CompletedTask;

        public void CleanUp()
        {
        }

        public void Dispose()
        {
            disposed = true;
            writeCharacteristic.WriteReceived -= OnWriteReceived;
            DataReceivedHandler = null;
        }

        private void OnWriteReceived(object sender, byte[] data)
        {
            if (!disposed && data.Length > 0)
            {
                DataReceivedHandler?.Invoke(this, new DataReceivedEventArgs { Payload = data });
            }
        }
    }
}
