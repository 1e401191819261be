// Part of the Shiny.BluetoothLE stand-in: the managed scan over the in-process radio. It sweeps
// the radio's advertising peripherals a few times a second while it runs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Shiny.BluetoothLE.Radio;

namespace Shiny.BluetoothLE.Managed
{
    /// <summary>
    /// Start claims the scan under the lock, counts it on the radio, sweeps once at once and then
    /// every 200 ms on a pool task until Stop cancels the token, which completes the returned task.
    /// A second Start while running throws. Each sweep keeps advertising peripherals that list any
    /// filtered service UUID, updates the existing entry or appends a new one to a replaced array,
    /// and stops early once the scan is stopped.
    /// </summary>
    public class ManagedScan : IManagedScan
    {
        private static readonly TimeSpan SweepInterval = TimeSpan.FromMilliseconds(200);

        private readonly BleRadio radio;
        private readonly object gate = new object();
        private ManagedScanResult[] peripherals = Array.Empty<ManagedScanResult>();
        private CancellationTokenSource scanCancellation;
        private TaskCompletionSource<bool> scanCompletion;

        public ManagedScan(BleRadio radio)
        {
            this.radio = radio ?? throw new ArgumentNullException(nameof(radio));
        }

        /// <inheritdoc />
        public bool IsScanning { get; private set; }

        /// <inheritdoc />
        public IReadOnlyList<ManagedScanResult> Peripherals => peripherals;

        /// <inheritdoc />
        public Task Start(ScanConfig scanConfig = null)
        {
            lock (gate)
            {
                if (IsScanning)
                {
                    throw new InvalidOperationException("The scan is already running.");
                }

                IsScanning = true;
                scanCancellation = new CancellationTokenSource();
                scanCompletion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            }

            radio.ScanStarted();
            List<string> filter = (scanConfig?.ServiceUuids ?? new List<string>()).Select(BleUuid.Normalize).ToList();
            CancellationToken token = scanCancellation.Token;
            TaskCompletionSource<bool> completion = scanCompletion;
            Sweep(filter);
            _ = Task.Run(async () =>
            {
                try
                {
                    while (!token.IsCancellationRequested)
                    {
                        await Task.Delay(SweepInterval, token).ConfigureAwait(false);
                        Sweep(filter);
                    }
                }
                catch (OperationCanceledException)
                {
                }
                finally
                {
                    completion.TrySetResult(true);
                }
            });
            return completion.Task;
        }

        /// <inheritdoc />
        public void Stop()
        {
            lock (gate)
            {
                if (!IsScanning)
                {
                    return;
                }

                IsScanning = false;
                scanCancellation.Cancel();
            }

            radio.ScanStopped();
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Stop();
        }

        private void Sweep(List<string> serviceFilter)
        {
            DateTimeOffset now = DateTimeOffset.Now;
            foreach (SimulatedPeripheral peripheral in radio.GetAdvertisingPeripherals())
            {
                AdvertisementData advertisement = peripheral.Advertisement;
                if (advertisement == null)
                {
                    continue;
                }

                if (serviceFilter.Count > 0 && !advertisement.ServiceUuids.Any(serviceFilter.Contains))
                {
                    continue;
                }

                lock (gate)
                {
                    if (!IsScanning)
                    {
                        return;
                    }

                    ManagedScanResult result = peripherals.FirstOrDefault(r => r.Peripheral == peripheral);
                    if (result == null)
                    {
                        result = new ManagedScanResult(peripheral);
                        result.Update(advertisement, now);
                        // Copy on write: a reader holding the old array keeps valid indexes.
                        peripherals = peripherals.Append(result).ToArray();
                    }
                    else
                    {
                        result.Update(advertisement, now);
                    }
                }
            }
        }
    }
}
