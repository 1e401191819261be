// Stands in for Shiny.BluetoothLE's peripheral extension methods (state checks and the async forms).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;

namespace Shiny.BluetoothLE
{
    public static class PeripheralExtensions
    {
        public static bool IsConnected(this IPeripheral peripheral) => peripheral.Status == ConnectionState.Connected;

        public static bool IsDisconnected(this IPeripheral peripheral) => peripheral.Status == ConnectionState.Disconnected;

        /// <summary>
        /// Connects and completes once the peripheral is connected; throws if the link fails
        /// before that, and cancels the connection when the token is cancelled.
        /// </summary>
        public static async Task ConnectAsync(this IPeripheral peripheral, ConnectionConfig config = null, CancellationToken cancelToken = default)
        {
            if (peripheral.IsConnected())
            {
                return;
            }

            // The caller goes on on another thread than the one that reports the connection.
            var completion = new TaskCompletionSource<ConnectionState>(TaskCreationOptions.RunContinuationsAsynchronously);
            using IDisposable subscription = peripheral
                .WhenStatusChanged()
                .Skip(1)
                .Where(state => state == ConnectionState.Connected || state == ConnectionState.Disconnected)
                .Take(1)
                .Subscribe(state => completion.TrySetResult(state), ex => completion.TrySetException(ex));
            using CancellationTokenRegistration registration = cancelToken.Register(() => completion.TrySetCanceled(cancelToken));
            Task<ConnectionState> connected = completion.Task;

            peripheral.Connect(config);
            ConnectionState state;
            try
            {
                state = await connected.ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                peripheral.CancelConnection();
                throw;
            }

            if (state != ConnectionState.Connected)
            {
                throw new InvalidOperationException($"Peripheral {peripheral.Uuid} could not be connected.");
            }
        }

        /// <summary>
        /// Discovers the GATT services.
        /// </summary>
        public static Task<IList<IGattService>> GetServicesAsync(this IPeripheral peripheral, CancellationToken cancelToken = default)
            => peripheral.GetServices().Take(1).ToTask(cancelToken);

        /// <summary>
        /// Emits the characteristics of the given service (nothing when the service is absent).
        /// </summary>
        public static IObservable<IList<IGattCharacteristic>> GetCharacteristicsByService(this IPeripheral peripheral, string serviceUuid)
            => peripheral
                .GetServices()
                .Select(services => services.FirstOrDefault(service => BleUuid.AreEqual(service.Uuid, serviceUuid)))
                .Where(service => service != null)
                .SelectMany(service => service.GetCharacteristicsAsync());

        /// <summary>
        /// Finds a characteristic by its service and its own UUID; null when either is absent.
        /// </summary>
        public static async Task<IGattCharacteristic> GetKnownCharacteristicAsync(this IPeripheral peripheral, string serviceUuid, string characteristicUuid, CancellationToken cancelToken = default)
        {
            IList<IGattService> services = await peripheral.GetServicesAsync(cancelToken).ConfigureAwait(false);
            IGattService service = services.FirstOrDefault(s => BleUuid.AreEqual(s.Uuid, serviceUuid));
            if (service == null)
            {
                return null;
            }

            IList<IGattCharacteristic> characteristics = await service.GetCharacteristicsAsync(cancelToken).ConfigureAwait(false);
            return characteristics.FirstOrDefault(c => BleUuid.AreEqual(c.Uuid, characteristicUuid));
        }
    }
}
