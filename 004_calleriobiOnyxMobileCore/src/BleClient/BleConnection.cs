/*
 * Keeps a BLE link to one service of the peripheral: it finds that service's write characteristic
 * and subscribes to its notify characteristic, so incoming data reaches ReceiveData. After the
 * peripheral's services change, TryReconnectAfterServiceChangeAsync queries the service list again
 * and again until the target service appears. It reruns GetCharacteristics from inside that query,
 * then polls until both the write characteristic and the notify subscription are set again.
 * SendData and SendDataAsync refuse to send while the peripheral is disconnected or no write
 * characteristic is known, and they report any failure as false.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using Microsoft.Extensions.Logging;
using Polly;
using Shiny.BluetoothLE;
using System.Threading;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.BleClient
{
    public class BleConnection : BleConnectionBase
    {
        public BleConnection(IPeripheral peripheral, IRuntimePlatform runtimePlatform, int firmwareApiVersion, ILoggerFactory loggerFactory)
            : base(peripheral, runtimePlatform, firmwareApiVersion, loggerFactory)
        {
        }

        /// <summary>
        /// Does nothing when the peripheral is not connected; otherwise both characteristics are
        /// filled in later from the subscription callback, so they may still be null when this
        /// method returns.
        /// </summary>
        protected override void GetCharacteristics()
        {
            if (Peripheral.IsConnected())
            {
                // Clearing both fields first lets TryReconnectAfterServiceChangeAsync tell fresh
                // characteristics from stale ones, and disposing the old notify subscription keeps
                // a second one from also feeding ReceiveData.
                WriteCharacteristic = null;
                if (NotifyUnsubscriber != null)
                {
                    NotifyUnsubscriber.Dispose();
                    NotifyUnsubscriber = null;
                }

                Peripheral.GetCharacteristicsByService("3ed1b200-c0c9-4674-91f9-c2f0afce273c")
                    .Subscribe(
                        characteristics =>
                        {
                            // UUIDs are matched ordinally, so a characteristic reported in a
                            // different letter case matches neither branch and is ignored.
                            foreach (var characteristic in characteristics)
                            {
                                // Get Characteristics for the Device
                                if (characteristic.Uuid.Equals("3ed1b210-c0c9-4674-91f9-c2f0afce273c", StringComparison.Ordinal))
                                {
                                    // Get Characteristics for Writing from the UUID
                                    // Standard Data
                                    logger.LogDebug("BLE Connection: Get Write Characteristics [" + characteristic.Uuid + "]");
                                    WriteCharacteristic = characteristic;
                                }
                                else if (characteristic.Uuid.Equals("3ed1b220-c0c9-4674-91f9-c2f0afce273c", StringComparison.Ordinal))
                                {
                                    // Responses from the Reader
                                    logger.LogDebug("BLE Connection: Get Notify Characteristics [" + characteristic.Uuid + "]");
                                    // Each notification's payload is forwarded to ReceiveData; the
                                    // subscription is kept so the next call can dispose it before
                                    // resubscribing.
                                    NotifyUnsubscriber = characteristic.Notify(true)
                                        .Subscribe(result => { ReceiveData(result.Data); });
                                }
                            }
                        });
            }
            
        }

        private async Task<bool> WhenServiceChangedAsync(string targetService, Action action, CancellationToken cancellationToken = default)
        {
            // With 100 iterations and a 100 ms pause after each miss, the search gives up after
            // about 10 seconds of pauses plus however long the queries take.
            return await TryChangeServiceLoopAsync(targetService, action, 100, cancellationToken).ConfigureAwait(true);
        }

        private async Task<bool> TryChangeServiceLoopAsync(string targetService, Action action, int iterations, CancellationToken cancellationToken)
        {
            for (int i = 0; i < iterations; i++)
            {
                logger.LogInformation($"TryChangeService Iteration: {i + 1}");
                
                // Checked before each query, so a cancellation between iterations returns false
                // without starting another query.
                if (cancellationToken.IsCancellationRequested)
                {
                    logger.LogDebug("Stopping service search... Task cancelled.");
                    return false;
                }
                
                var changeTask = TryChangeServiceAsync(targetService, action);
                // The infinite delay only finishes when the token is cancelled, so this wait ends
                // when the query answers or on cancellation, whichever comes first.
                await Task.WhenAny(changeTask, Task.Delay(Timeout.Infinite, cancellationToken)).ConfigureAwait(true);
                // When cancellation won, the query task is left pending and false is returned.
                if (!changeTask.IsCompleted)
                {
                    logger.LogDebug("Stopping service search... Task cancelled.");
                    return false;
                }
                // A false answer (target absent, query failed or ended, or action threw) falls
                // through to the pause and the next iteration.
                if (await changeTask.ConfigureAwait(true))
                {
                    return true;
                }
                // Unlike the checks above, a cancellation during this pause throws
                // TaskCanceledException out of the method instead of returning false.
                await Task.Delay(100, cancellationToken).ConfigureAwait(true);
            }
            
            logger.LogDebug($"Stopping service search... Not found after {iterations} iterations.");
            return false;
        }
        
        /// <summary>
        /// Answers true as soon as one emitted service list holds the target, and false if the
        /// first list lacks it, the query fails or ends without a list, or the action throws; the
        /// task stays unfinished if the query neither emits nor ends.
        /// </summary>
        private Task<bool> TryChangeServiceAsync(string targetService, Action action)
        {
            var completionSource = new TaskCompletionSource<bool>();
            Peripheral.GetServices().Subscribe(service =>
            {
                for (int i = 0; i < service.Count; i++)
                {
                    var serviceItem = service[i];
                    logger.LogInformation($"Newly detected service {i + 1}: {serviceItem.Uuid}");
                    if (serviceItem.Uuid == targetService)
                    {
                        logger.LogDebug("Found target service. Invoking passed action...");
                        try
                        {
                            action.Invoke();
                        }
                        catch (Exception e)
                        {
                            logger.LogError(e, "Passed action threw during service search");
                            completionSource.TrySetResult(false);
                            return;
                        }
                        completionSource.TrySetResult(true);
                        return;
                    }
                }

                // Only the first emitted list settles the task, because later TrySetResult calls
                // on an already finished source have no effect.
                completionSource.TrySetResult(false);
            },
            e =>
            {
                logger.LogError(e, "Service query failed during service search");
                completionSource.TrySetResult(false);
            },
            () => completionSource.TrySetResult(false));
            return completionSource.Task;
        }

        public async Task<bool> TryReconnectAfterServiceChangeAsync(string targetService, CancellationToken cancellationToken = default)
        {
            // GetCharacteristics is passed as the action, so it runs inside the service query
            // callback as soon as the target service is seen.
            var serviceChanged = await WhenServiceChangedAsync(targetService, GetCharacteristics, cancellationToken).ConfigureAwait(true);
            if (serviceChanged)
            {
                // Polls up to 50 times, 100 ms apart, so about 5 seconds; if the characteristics
                // never appear, the loop simply ends and true is still returned.
                for (int attempt = 0; attempt < 50; attempt++)
                {
                    logger.LogInformation($"Waiting for characteristics to be set in connection. Try #{attempt + 1}");
                    if (WriteCharacteristic != null && NotifyUnsubscriber != null)
                    {
                        break;
                    }

                    await Task.Delay(100, cancellationToken).ConfigureAwait(true);
                }
            }

            // Only the service search result is returned; it does not tell whether the
            // characteristics were found.
            return serviceChanged;
        }

        public override bool SendData(byte[] data)
        {
            // Serializes synchronous sends on this instance so only one HandleSendData runs at a
            // time; SendDataAsync does not take this lock.
            lock (this) // Lock other Send Data
            {
                try
                {
                    // If not have a device or not connected
                    if (Peripheral == null || !Peripheral.IsConnected())
                    {
                        return false;
                    }

                    // The null check runs through PollyPolicy; if it still throws, the catch below
                    // logs it and returns false.
                    PollyPolicy.Execute(() =>
                    {
                        if (WriteCharacteristic == null)
                        {
                            throw new InvalidOperationException("write characteristic must not be null!");
                        }
                    });

                    // Check Firmware
                    var status = HandleSendData(data, true);
                    return status;
                }
                catch (Exception e)
                {
                    logger.LogError(e, "Send Data Throw Exception");
                    return false;
                }
            }
        }
        
        /// <summary>
        /// Same checks as SendData but without the lock; exceptions from the policy check or from
        /// HandleSendDataAsync, including cancellation through token, are logged and turned into
        /// false.
        /// </summary>
        public override async Task<bool> SendDataAsync(byte[] data, CancellationToken token = default)
        {
            try
            {
                // If not have a device or not connected
                if (Peripheral == null || !Peripheral.IsConnected())
                {
                    return false;
                }

                PollyPolicy.Execute(() =>
                {
                    if (WriteCharacteristic == null)
                    {
                        throw new InvalidOperationException("write characteristic must not be null!");
                    }
                });

                // Check Firmware
                var status = await HandleSendDataAsync(data, true, token).ConfigureAwait(true);
                return status;
            }
            catch (Exception e)
            {
                logger.LogError(e, "Send Data Throw Exception");
                return false;
            }
        }
    }
}
