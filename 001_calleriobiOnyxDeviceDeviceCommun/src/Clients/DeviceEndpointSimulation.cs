/*
 * Acts as a loopback stream: bytes passed to SendData are raised straight back to
 * DataReceivedHandler subscribers as received data, with no real device behind it. ConnectAsync
 * only yields briefly, and Dispose detaches subscribers once.
 */
using Microsoft.Extensions.Logging;
using callerio.biOnyx.Shared.Models;
using System.Threading.Tasks;
using System.Threading;
using System;
using callerio.biOnyx.Device.DeviceCommunication.SerialProtocol;

namespace callerio.biOnyx.Device.DeviceCommunication.Clients
{
    public class DeviceEndpointSimulation : IStreamInterface
    {
        public event EventHandler<DataReceivedEventArgs> DataReceivedHandler;
        private bool disposedValue;

        public DeviceEndpointSimulation(ILogger<DeviceEndpointSimulation> logger)
        {
        }

        public bool SendData(byte[] data)
        {
            // Subscribers run synchronously on the sender's thread; with none attached the data is
            // dropped, yet true is still returned.
            DataReceivedHandler?.Invoke(this, new DataReceivedEventArgs()
            {
                Payload = data
            });
            return true;
        }

        public Task<bool> SendDataAsync(byte[] data, CancellationToken token = default)
        {
            // Completes synchronously with SendData's result, without checking the token.
            return Task.FromResult(SendData(data));
        }

        public async Task ConnectAsync()
        {
            await Task.Delay(1).ConfigureAwait(false);
        }

        public void CleanUp()
        {
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeat Dispose calls are no-ops.
            if (!disposedValue)
            {
                // dispose managed state (managed objects)
                if (disposing)
                {
                    // After this, SendData still returns true but raises nothing.
                    DataReceivedHandler = null;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }
    }
}
