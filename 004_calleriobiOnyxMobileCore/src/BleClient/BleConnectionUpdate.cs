/*
 * Connects to a different service than BleConnection, with its own write and notify
 * characteristics, and sends through HandleSendData and HandleSendDataAsync with false as the
 * second argument, where BleConnection passes true. ConnectAsync fetches the characteristics when
 * the write characteristic is missing and then checks it under PollyPolicy. SendData reports
 * failures as false, while SendDataAsync throws them to the caller.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Shared.Models;
using Microsoft.Extensions.Logging;
using Shiny.BluetoothLE;
using System.Threading;
using System.Threading.Tasks;
using Polly;

namespace callerio.biOnyx.Mobile.Core.BleClient
{
    public class BleConnectionUpdate: BleConnectionBase
    {
        /// <summary>
        /// SendData locks on this private object, so outside code that locks on the instance does
        /// not contend with sends.
        /// </summary>
        private readonly object myLock = new object();

        public BleConnectionUpdate(IPeripheral peripheral, IRuntimePlatform runtimePlatform, int firmwareApiVersion, ILoggerFactory loggerFactory) 
            : base(peripheral, runtimePlatform, firmwareApiVersion, loggerFactory)
        {
        }

        /// <summary>
        /// Clears only the write characteristic before the query; both fields are set later from
        /// the subscription callback, so they may still be unset when this returns.
        /// </summary>
        protected override void GetCharacteristics()
        {
            if (Peripheral.IsConnected())
            {
                WriteCharacteristic = null;

                Peripheral.GetCharacteristicsByService("3ed1bA00-c0c9-4674-91f9-c2f0afce273c")
                    .Subscribe(
                        characteristics =>
                        {
                            // Characteristic UUIDs are matched ordinally, so their letter case
                            // must agree exactly with what the peripheral reports.
                            foreach (var characteristic in characteristics)
                            {
                                // Get Characteristics for the Device
                                if (characteristic.Uuid.Equals("3ed1ba10-c0c9-4674-91f9-c2f0afce273c", StringComparison.Ordinal))
                                {
                                    // Get Characteristics for Writing from the UUID
                                    // Standard Data
                                    logger.LogDebug("BLE Connection: Get Write Characteristics [" + characteristic.Uuid + "]");
                                    WriteCharacteristic = characteristic;
                                }
                                else if (characteristic.Uuid.Equals("3ed1ba20-c0c9-4674-91f9-c2f0afce273c", StringComparison.Ordinal))
                                {
                                    // Responses from the Reader
                                    logger.LogDebug("BLE Connection: Get Notify Characteristics [" + characteristic.Uuid + "]");
                                    // Notifications reach ReceiveData for as long as this
                                    // subscription stays undisposed.
                                    NotifyUnsubscriber = characteristic.Notify(true)
                                        .Subscribe(result => { ReceiveData(result.Data); });
                                }
                            }
                        });
            }
        }

        public override bool SendData(byte[] data)
        {
            lock (myLock) // Lock other Send Data
            {
                try
                {
                    // If not have a device or not connected
                    if (Peripheral == null || !Peripheral.IsConnected())
                    {
                        return false;
                    }

                    // If the write characteristic is still null after the policy runs, the
                    // exception lands in the catch and the send reports false.
                    PollyPolicy.Execute(() =>
                    {
                        if (WriteCharacteristic == null)
                        {
                            throw new InvalidOperationException("write characteristic must not be null!");
                        }
                    });

                    // Check Firmware
                    var status = HandleSendData(data, false);
                    return status;
                }
                catch (Exception e)
                {
                    logger.LogError(e, "Send Data Throw Exception");
                    return false;
                }
            }
        }
        
        public override async Task<bool> SendDataAsync(byte[] data, CancellationToken token = default)
        {
            // Unlike SendData, there is no connection check and no policy here; a missing write
            // characteristic throws straight to the caller.
            if (WriteCharacteristic == null)
            {
                throw new InvalidOperationException("write characteristic must not be null!");
            }

            try
            {
                return await HandleSendDataAsync(data, false, token).ConfigureAwait(true);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Send Data Throw Exception");
                // Errors are logged and rethrown, so callers must handle exceptions rather than a
                // false result.
                throw;
            }
        }

        /// <summary>
        /// Not async, so an exception from the policy check is thrown directly from the call before
        /// any task is returned; when disconnected it returns at once without touching the
        /// characteristics.
        /// </summary>
        public override Task ConnectAsync()
        {
            if (Peripheral == null || !Peripheral.IsConnected())
            {
                return Task.CompletedTask;
            }

            if (WriteCharacteristic == null)
            {
                // GetCharacteristics fills the field from a subscription callback, so the check
                // below may still see null and then depends on PollyPolicy.
                GetCharacteristics();
            }
            
            PollyPolicy.Execute(() =>
            {
                if (WriteCharacteristic == null)
                {
                    throw new InvalidOperationException("write characteristic must not be null!");
                }
            });
            return Task.CompletedTask;
        }
    }
}
