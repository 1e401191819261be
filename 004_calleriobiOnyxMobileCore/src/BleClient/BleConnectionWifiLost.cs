/*
 * Bluetooth LE connection for the Wi-Fi-lost service: it finds the service's write and notify
 * characteristics on the connected peripheral and sends data with write-with-response.
 * GetCharacteristics discovers them asynchronously, so WriteCharacteristic may still be null when
 * a send starts. Both send paths check it through the base class's PollyPolicy and report any
 * failure as false rather than throwing. Notifications from the notify characteristic go to the
 * base class's ReceiveData.
 */
#nullable enable

using System;
using System.Threading;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using Microsoft.Extensions.Logging;
using Shiny.BluetoothLE;

namespace callerio.biOnyx.Mobile.Core.BleClient
{
    public class BleConnectionWifiLost : BleConnectionBase
    {
        public BleConnectionWifiLost(
            IPeripheral peripheral,
            IRuntimePlatform runtimePlatform,
            int firmwareApiVersion,
            ILoggerFactory loggerFactory)
            : base(peripheral, runtimePlatform, firmwareApiVersion, loggerFactory)
        {
        }

        /// <summary>
        /// Does nothing when disconnected. WriteCharacteristic is reset to null first, so a send
        /// cannot use a characteristic from an earlier discovery; the new one is set only inside
        /// the subscription callback.
        /// </summary>
        protected override void GetCharacteristics()
        {
            if (!Peripheral!.IsConnected()) return;

            WriteCharacteristic = null;
            Peripheral.GetCharacteristicsByService("3ed1b200-c0c9-4674-91f9-c2f0afce273c").Subscribe(
                (characteristics) =>
                {
                    foreach (var c in characteristics)
                    {
                        if (c.Uuid.Equals("3ed1b210-c0c9-4674-91f9-c2f0afce273c", StringComparison.Ordinal))
                        {
                            logger.LogDebug("BLE Connection: Get Write Characteristics [" + c.Uuid + "]");
                            WriteCharacteristic = c;
                        }
                        else if (c.Uuid.Equals("3ed1b220-c0c9-4674-91f9-c2f0afce273c", StringComparison.Ordinal))
                        {
                            logger.LogDebug("BLE Connection: Get Notify Characteristics [" + c.Uuid + "]");
                            // The notification subscription is stored in NotifyUnsubscriber,
                            // overwriting whatever that field held, and each notification's bytes
                            // go to ReceiveData.
                            NotifyUnsubscriber = c.Notify(true)
                                .Subscribe(result =>
                                {
                                    ReceiveData(result.Data);
                                });
                        }
                    }
                });
        }

        public override bool SendData(byte[] data)
        {
            // Locking on the instance serializes synchronous sends; SendDataAsync takes no lock.
            lock (this)
            {
                try
                {
                    if (Peripheral == null || !Peripheral.IsConnected())
                    {
                        return false;
                    }

                    // Whatever PollyPolicy finally throws is caught below, so a missing
                    // characteristic results in false.
                    PollyPolicy.Execute(() =>
                    {
                        if (WriteCharacteristic is null)
                            throw new InvalidOperationException("write characteristic must not be null!");
                    });

                    // For wifi lost characteristic we use writeWithResponse
                    return HandleSendData(data, true);
                }
                catch (Exception e)
                {
                    logger.LogError(e, "Send Data Throw Exception");
                    return false;
                }
            }
        }

        /// <summary>
        /// Same checks as SendData, but it awaits the write and passes the cancellation token
        /// through.
        /// </summary>
        public override async Task<bool> SendDataAsync(byte[] data, CancellationToken token = default)
        {
            try
            {
                if (Peripheral == null || !Peripheral.IsConnected())
                {
                    return false;
                }

                PollyPolicy.Execute(() =>
                {
                    if (WriteCharacteristic is null)
                        throw new InvalidOperationException("write characteristic must not be null!");
                });

                return await HandleSendDataAsync(data, true, token).ConfigureAwait(true);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Send Data Throw Exception");
                return false;
            }
        }
    }
}
