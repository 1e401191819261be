// Part of the Shiny.BluetoothLE stand-in: a GATT characteristic of a peripheral on the in-process
// radio. The app's writes reach the owner through WriteReceived, reads through ReadHandler (or
// Value), and the owner sends notifications with SendNotification.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Shiny.BluetoothLE.Radio
{
    public class SimulatedGattCharacteristic : IGattCharacteristic
    {
        private readonly object gate = new object();
        private readonly List<IObserver<GattCharacteristicResult>> subscribers = new List<IObserver<GattCharacteristicResult>>();
        private readonly SimulatedPeripheral peripheral;

        internal SimulatedGattCharacteristic(SimulatedGattService service, SimulatedPeripheral peripheral, string uuid)
        {
            Service = service;
            this.peripheral = peripheral;
            Uuid = BleUuid.Normalize(uuid);
        }

        /// <summary>
        /// Raised, in order and off the app's thread, with each value the app writes.
        /// </summary>
        public event EventHandler<byte[]> WriteReceived;

        /// <summary>
        /// Raised when the app subscribes to (true) or leaves (false) the notifications.
        /// </summary>
        public event EventHandler<bool> SubscriptionChanged;

        /// <inheritdoc />
        public IGattService Service { get; }

        /// <inheritdoc />
        public string Uuid { get; }

        /// <summary>
        /// The value a read returns when no ReadHandler is set.
        /// </summary>
        public byte[] Value { get; set; }

        /// <summary>
        /// Answers the app's reads; when null, Value is returned.
        /// </summary>
        public Func<byte[]> ReadHandler { get; set; }

        /// <summary>
        /// Whether the app is subscribed to the notifications.
        /// </summary>
        public bool HasSubscribers
        {
            get
            {
                lock (gate)
                {
                    return subscribers.Count > 0;
                }
            }
        }

        /// <summary>
        /// Sends a notification to the app's subscribers (dropped when there are none or the link is down).
        /// </summary>
        public void SendNotification(byte[] data)
        {
            if (!peripheral.IsConnected())
            {
                return;
            }

            byte[] copy = data?.ToArray() ?? Array.Empty<byte>();
            List<IObserver<GattCharacteristicResult>> targets;
            lock (gate)
            {
                targets = subscribers.ToList();
            }

            if (targets.Count == 0)
            {
                return;
            }

            var result = new GattCharacteristicResult(this, copy);
            peripheral.ToApp.Enqueue(() =>
            {
                foreach (IObserver<GattCharacteristicResult> observer in targets)
                {
                    bool stillSubscribed;
                    lock (gate)
                    {
                        stillSubscribed = subscribers.Contains(observer);
                    }

                    if (stillSubscribed)
                    {
                        observer.OnNext(result);
                    }
                }
            });
        }

        /// <inheritdoc />
        public IObservable<GattCharacteristicResult> Notify(bool useIndicationsIfAvailable = false)
            => Observable.Create<GattCharacteristicResult>(observer =>
            {
                if (!peripheral.IsConnected())
                {
                    observer.OnError(new InvalidOperationException($"Peripheral {peripheral.Uuid} is not connected."));
                    return Disposable.Empty;
                }

                lock (gate)
                {
                    subscribers.Add(observer);
                }

                SubscriptionChanged?.Invoke(this, true);
                return Disposable.Create(() =>
                {
                    bool removed;
                    lock (gate)
                    {
                        removed = subscribers.Remove(observer);
                    }

                    if (removed)
                    {
                        SubscriptionChanged?.Invoke(this, false);
                    }
                });
            });

        /// <inheritdoc />
        public IObservable<GattCharacteristicResult> Write(byte[] data, bool withResponse = true)
            => Observable.FromAsync(cancelToken => WriteAsync(data, withResponse, cancelToken));

        /// <inheritdoc />
        public async Task<GattCharacteristicResult> WriteAsync(byte[] data, bool withResponse = true, CancellationToken cancelToken = default)
        {
            cancelToken.ThrowIfCancellationRequested();
            EnsureConnected();
            byte[] copy = data?.ToArray() ?? Array.Empty<byte>();
            Task delivery = peripheral.ToDevice.Enqueue(() => WriteReceived?.Invoke(this, copy));
            if (withResponse)
            {
                // A write with response completes when the peripheral has taken the value.
                await delivery.WaitAsync(cancelToken).ConfigureAwait(false);
            }

            return new GattCharacteristicResult(this, copy);
        }

        /// <inheritdoc />
        public async Task<GattCharacteristicResult> ReadAsync(CancellationToken cancelToken = default)
        {
            cancelToken.ThrowIfCancellationRequested();
            EnsureConnected();
            byte[] value = await peripheral.ToDevice
                .Enqueue(() => ReadHandler != null ? ReadHandler() : Value)
                .WaitAsync(cancelToken)
                .ConfigureAwait(false);
            return new GattCharacteristicResult(this, value?.ToArray());
        }

        internal void DropSubscriptions()
        {
            bool hadSubscribers;
            lock (gate)
            {
                hadSubscribers = subscribers.Count > 0;
                subscribers.Clear();
            }

            if (hadSubscribers)
            {
                SubscriptionChanged?.Invoke(this, false);
            }
        }

        private void EnsureConnected()
        {
            if (!peripheral.IsConnected())
            {
                throw new InvalidOperationException($"Peripheral {peripheral.Uuid} is not connected.");
            }
        }
    }
}
