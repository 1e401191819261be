using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using callerio.biOnyx.Device.DeviceCommunication;
using callerio.biOnyx.Device.DeviceCommunication.SerialProtocol;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using Microsoft.Extensions.Logging;
using Polly;
using Shiny.BluetoothLE;

namespace callerio.biOnyx.Mobile.Core.BleClient
{
    /// <summary>
    /// Base class for BLE connection to a biOnyx device
    /// </summary>
    public abstract class BleConnectionBase :
        IDisposable,
        IStreamInterface
    {
        /// <summary>
        /// The logger of the connection's own type, set before the constructor looks up the
        /// characteristics, whose callbacks log.
        /// </summary>
        protected readonly ILogger logger;
        private readonly int firmwareApiVersion;

        /// <summary>
        /// Indicates the offset of container data and the indicator of the length of the data field
        /// </summary>
        private const int PackageHeaderSize = 3;
        private IDisposable mtuUnsubscriber;
        private int mtuSize;

        private readonly bool isAndroid14OrHigher;
        private readonly bool isIos;

        /// <inheritdoc />
        /// <summary>
        /// Event that is fired when data is received
        /// </summary>
        public event EventHandler<DataReceivedEventArgs> DataReceivedHandler;

        /// <summary>
        /// Runtime platform information
        /// </summary>
        public IRuntimePlatform RuntimePlatform { get; private set; }

        /// <summary>
        /// BLE Peripheral
        /// </summary>
        public IPeripheral Peripheral { get; private set; }

        /// <summary>
        /// Polly Policy for retry operations
        /// </summary>
        protected Policy PollyPolicy { get; }

        /// <summary>
        /// Unsubscriber for getting notifications
        /// </summary>
        protected IDisposable NotifyUnsubscriber { get; set; }

        /// <summary>
        /// Write characteristic for BLE connection
        /// </summary>
        protected IGattCharacteristic WriteCharacteristic { get; set; }

        /// <inheritdoc />
        /// <summary>
        /// Client initialization to call / discover services
        /// </summary>
        protected BleConnectionBase(IPeripheral peripheral, IRuntimePlatform runtimePlatform, 
            int firmwareApiVersion, ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger(GetType());
            Peripheral = peripheral;
            this.RuntimePlatform = runtimePlatform;
            this.firmwareApiVersion = firmwareApiVersion;
            // Every change to Disconnected runs CleanUp, which drops the cached MTU and
            // subscriptions for this connection.
            Peripheral.WhenStatusChanged().Subscribe(OnStatusChanged);
            // Retries any exception three times, one second apart, so there are four attempts in
            // total.
            PollyPolicy = Policy
                .Handle<Exception>()
                .WaitAndRetry(new[]
                {
                    TimeSpan.FromSeconds(1),
                    TimeSpan.FromSeconds(1),
                    TimeSpan.FromSeconds(1),
                });
            
            isAndroid14OrHigher = runtimePlatform.Platform.Equals("Android", StringComparison.OrdinalIgnoreCase)
                                  && runtimePlatform.Version >= new Version("14.0");
            // Any platform not named Android takes the iOS pacing delays.
            isIos = !runtimePlatform.Platform.Equals("Android", StringComparison.OrdinalIgnoreCase);

            // This runs inside the base constructor, so a derived GetCharacteristics override
            // executes before the derived constructor body and cannot rely on fields that body
            // sets.
            DoInit();
        }

        private void DoInit()
        {
            GetCharacteristics();
        }

        private void OnStatusChanged(ConnectionState obj)
        {
            if (obj == ConnectionState.Disconnected)
            {
                CleanUp();
            }
        }

        /// <summary>
        /// Cleanup up subscribes taking of 
        /// </summary>
        public void CleanUp()
        {
            logger.LogDebug($"BLE Connection: Call CleanUp [{Peripheral.Uuid}]");
            // Each subscription is disposed in its own try, so a failure in one still releases the
            // other. The outer catch keeps CleanUp from throwing into the status callback or
            // Dispose.
            try
            {
                // Zero makes the next send negotiate or read the MTU again, so a reconnect does
                // not reuse the old size.
                this.mtuSize = 0;
                try
                {
                    this.NotifyUnsubscriber?.Dispose();
                }
                catch (Exception e)
                {
                    logger.LogError(e, "BleConnection: Cleanup of BLE connection failed");
                }
                finally
                {
                    this.NotifyUnsubscriber = null;
                }

                try
                {
                    this.mtuUnsubscriber?.Dispose();
                }
                catch (Exception e)
                {
                    logger.LogError(e, "BleConnection: Cleanup of BLE connection failed");
                }
                finally
                {
                    this.mtuUnsubscriber = null;
                }

                this.NotifyUnsubscriber = null;
                this.WriteCharacteristic = null;
                this.mtuUnsubscriber = null;
            }
            catch (Exception e)
            {
                logger.LogError(e, "BleConnection: Cleanup of BLE connection failed");
            }
        }

        /// <inheritdoc />
        /// <summary>
        /// Write data to container and divide into several packages if they are too big
        /// </summary>
        protected bool HandleSendData(byte[] data, bool withResponse = true)
        {
            logger.LogDebug($"BLE Connection: HandleSendData send data length [{data.Length}]");
            // Android 14 or later with firmware API below 8 never requests an MTU and leaves
            // mtuSize at 0, so each call reads the peripheral's current MtuSize.
            if (isAndroid14OrHigher && firmwareApiVersion < 8)
            {
                this.SendPackages(this.WriteCharacteristic, Peripheral.MtuSize, data, withResponse);
            }
            else if (this.mtuSize == 0 && this.Peripheral.IsMtuRequestsAvailable())
            {
                // Android and iOS both support MTU request
                this.mtuUnsubscriber = this.Peripheral.TryRequestMtu(512)
                    .Subscribe(size =>
                    {
                        // The send happens only when a negotiated size arrives, so this method
                        // returns before any packet is written. If CleanUp disposes the
                        // subscription first, this data is not sent.
                        this.mtuSize = size;
                        this.SendPackages(this.WriteCharacteristic, this.mtuSize, data, withResponse);
                    });
            }
            else if (this.mtuSize == 0)
            {
                // iOS only supports writing up to 512 bytes at most, hence:
                this.mtuSize = Peripheral.MtuSize;
                this.SendPackages(this.WriteCharacteristic, this.mtuSize, data, withResponse);
            }
            else
            {
                // Android and iOS both respect MTU size 
                this.SendPackages(this.WriteCharacteristic, this.mtuSize, data, withResponse);
            }
            // Writes are subscribed without waiting for completion, so true only means sending was
            // started.
            return true;
        }
        

        /// <summary>
        /// Writes data packages. If the data is too big, split it into several packages
        /// </summary>
        /// <param name="data">Data package</param>
        /// <returns><c>true</c> if the data are sent successfully</returns>
        protected async Task<bool> HandleSendDataAsync(byte[] data, bool withResponse = true,
            CancellationToken token = default)
        {
            logger.LogDebug($"BLE Connection: HandleSendDataAsync send data length [{data.Length}]");
            if (this.mtuSize == 0 && this.Peripheral.IsMtuRequestsAvailable())
            {
                // Android and iOS both support MTU request
                if (!isAndroid14OrHigher || this.firmwareApiVersion >= 8)
                {
                    var mtuSizeCompletionSource = new TaskCompletionSource<int>();
                    var mtuSubscription = this.Peripheral.TryRequestMtu(512)
                        .Subscribe(size => mtuSizeCompletionSource.TrySetResult(size),
                            e => mtuSizeCompletionSource.TrySetException(e),
                            () => mtuSizeCompletionSource.TrySetResult(0));
                    this.mtuUnsubscriber = new CompositeDisposable(mtuSubscription,
                        Disposable.Create(() => mtuSizeCompletionSource.TrySetCanceled()));
                    // Resumes on the first size the request emits, or ends when the request
                    // fails, completes without a size, or is disposed.
                    var t = await mtuSizeCompletionSource.Task.ConfigureAwait(false);
                    this.mtuSize = t;
                    logger.LogDebug($"BLE Connection: choosen MTU size [{this.mtuSize}]");
                }
            }

            // Reached when MTU requests are unavailable or skipped. The cached value is reused by
            // later calls until CleanUp resets it to 0.
            if (this.mtuSize == 0)
            {
                //On iOS MTU can't be requested, on older Android we use the default value from peripheral
                //iOS only supports writing up to 512 bytes at most 
                this.mtuSize = Peripheral.MtuSize;
                logger.LogDebug($"BLE Connection: choosen MTU size [{this.mtuSize}]");
                // Peripheral.MtuSize equals the mtuSize just cached.
                await this.SendPackagesAsync(this.WriteCharacteristic, Peripheral.MtuSize, data, 
                    withResponse, token).ConfigureAwait(false);
            }
            else
            {
                // Android and iOS both respect MTU size, but we limit it to 512 for both
                await this.SendPackagesAsync(this.WriteCharacteristic, this.mtuSize, data, withResponse, 
                    token).ConfigureAwait(false);
            }

            return true;
        }

        /// <summary>
        /// Split into packages, everything that doesn't fit in a package in mtu size is placed into a new package
        /// </summary>
        private void SendPackages(IGattCharacteristic characteristic, int mtuSize, byte[] data, bool withResponse)
        {
            //we need to subtract three bytes, because of the control bytes for a message
            int packageSize = Math.Min(mtuSize - 3, 512);

            // check if the data fits in one package
            if (data.Length <= packageSize)
            {
                // just copy the data and send it as it is
                characteristic.Write(data, withResponse).Subscribe();
                logger.LogDebug($"BLE Connection: SendPackages sent data length [{data.Length}]");
            }
            else
            {
                // Packets hold at most MTU minus 3, capped at 512. For an MTU of 185 and 400 bytes
                // of data this gives 182, 182 and 36. An MTU of 517 gives packets of 512.
                int i = 0;

                while (i < data.Length)
                {
                    // Blocks the calling thread 3 ms before every packet, the first one included.
                    if (isIos)
                    {
                        // if there are too many packages in a shot, some packages might get lost,
                        // a little wait helps in that case
                        Thread.Sleep(3);
                    }

                    // if rest package length == package size
                    if (i + packageSize < data.Length)
                    {
                        byte[] singlePackage = new byte[packageSize];
                        Array.Copy(data, i, singlePackage, 0, packageSize);
                        characteristic.Write(singlePackage, withResponse).Subscribe();
                        logger.LogDebug($"BLE Connection: SendPackages sent data length [{packageSize}]");
                    }
                    else
                    {
                        // The last packet carries the remaining 1 to packageSize bytes, so an
                        // exact fit also ends here.
                        byte[] singlePackage = new byte[data.Length - i];
                        Array.Copy(data, i, singlePackage, 0, data.Length - i);
                        characteristic.Write(singlePackage, withResponse).Subscribe();
                        logger.LogDebug($"BLE Connection: SendPackages sent data length [{singlePackage.Length}]");
                    }

                    i += packageSize;
                }
            }
        }

        /// <summary>
        /// Split into packages, everything that doesn't fit in a package in mtu size is placed into a new package
        /// </summary>
        private async Task SendPackagesAsync(IGattCharacteristic characteristic, int mtuSize, byte[] data, 
            bool withResponse, CancellationToken token = default)
        {
            //we need to subtract three bytes, because of the control bytes for a message
            int packageSize = Math.Min(mtuSize - 3, 512);

            // check if the data fits in one package
            if (data.Length <= packageSize)
            {
                // just copy the data and send it as it is
                await characteristic.WriteAsync(data, withResponse, token).ConfigureAwait(true);
            }
            else
            {
                int i = 0;

                while (i < data.Length)
                {
                    // Before each packet, the first one included. A cancelled token ends the send
                    // here with an exception.
                    if (isIos)
                    {
                        // if there are too many packages in a shot, some packages might get lost,
                        // a little wait helps in that case
                        await Task.Delay(3, token).ConfigureAwait(false);
                    }

                    // if rest package length == package size
                    if (i + packageSize < data.Length)
                    {
                        byte[] singlePackage = new byte[packageSize];
                        Array.Copy(data, i, singlePackage, 0, packageSize);
                        await characteristic.WriteAsync(singlePackage, withResponse, token).ConfigureAwait(false);

                        // Together with the wait at the top of the loop, full packets on iOS are
                        // spaced about 6 ms apart.
                        if (isIos)
                        {
                            await Task.Delay(3, token).ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        byte[] singlePackage = new byte[data.Length - i];
                        Array.Copy(data, i, singlePackage, 0, data.Length - i);
                        await characteristic.WriteAsync(singlePackage, withResponse, token).ConfigureAwait(false);
                    }

                    i += packageSize;
                }
            }
        }

        /// <summary>
        /// Send notification to others containing data
        /// </summary>
        /// <param name="data">Data</param>
        public void ReceiveData(byte[] data)
        {
            // Zero-length notifications are dropped, so handlers never see an empty payload. The
            // array is passed on without copying.
            if (data.Length > 0)
            {
                DataReceivedHandler?.Invoke(this, new DataReceivedEventArgs
                {
                    Payload = data,
                });
            }
        }

        /// <summary>
        /// Discovers services and their characteristics to start with
        /// </summary>
        protected abstract void GetCharacteristics();

        /// <summary>
        /// Sends data to the device
        /// </summary>
        public abstract bool SendData(byte[] data);

        /// <summary>
        /// Sends data to the device asynchronously
        /// </summary>
        public abstract Task<bool> SendDataAsync(byte[] data, CancellationToken token = default);

        /// <inheritdoc />
        /// <summary>
        /// Client should not need to call connect because they are connected in their constructor.
        /// Other clients might need to call connect (TCP, ...)
        /// </summary>
        public virtual Task ConnectAsync()
        {
            // A BLE peripheral is already connected when it is passed in, so there is nothing to
            // do here.
            return Task.CompletedTask;
        }

        #region IDisposable Support

        private bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose does nothing.
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    // Handlers are cleared before CleanUp, so subscribers get no further data
                    // events.
                    this.DataReceivedHandler = null;
                    this.CleanUp();
                }

                this.disposedValue = true;
            }
        }

        /// <inheritdoc />
        /// <summary>
        /// This code added to correctly implement the disposable pattern.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        
        #endregion
    }
}
