// Part of the Shiny.BluetoothLE stand-in: a peripheral on the in-process radio. Its owner (a device
// stand-in) sets what it advertises and adds its GATT services; the app sees it as an IPeripheral.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;

namespace Shiny.BluetoothLE.Radio
{
    public class SimulatedPeripheral : IPeripheral
    {
        /// <summary>
        /// The MTU of a link before it is negotiated.
        /// </summary>
        public const int DefaultMtu = 23;

        private readonly object gate = new object();
        private readonly List<SimulatedGattService> services = new List<SimulatedGattService>();
        private readonly object statusGate = new object();
        private readonly Subject<ConnectionState> statusChanges = new Subject<ConnectionState>();
        private ConnectionState status = ConnectionState.Disconnected;
        private int linkUp;

        public SimulatedPeripheral(string uuid, string name, AdvertisementData advertisement)
        {
            Uuid = BleUuid.Normalize(uuid ?? throw new ArgumentNullException(nameof(uuid)));
            Name = name;
            Advertisement = advertisement;
        }

        /// <summary>
        /// Raised (on the radio's delivery thread) when the app has connected.
        /// </summary>
        public event EventHandler Connected;

        /// <summary>
        /// Raised (on the radio's delivery thread) when the link is gone, whichever side dropped it.
        /// </summary>
        public event EventHandler Disconnected;

        /// <inheritdoc />
        public string Uuid { get; }

        /// <inheritdoc />
        public string Name { get; set; }

        /// <summary>
        /// What the peripheral advertises; may be replaced at any time.
        /// </summary>
        public AdvertisementData Advertisement { get; set; }

        /// <summary>
        /// Whether the peripheral is advertising (the scanner sees only advertising peripherals).
        /// </summary>
        public bool IsAdvertising { get; set; } = true;

        /// <summary>
        /// The largest MTU the peripheral agrees to.
        /// </summary>
        public int MaxMtu { get; set; } = 517;

        /// <summary>
        /// Whether the phone may negotiate the MTU (true as on Android).
        /// </summary>
        public bool MtuRequestsAvailable { get; set; } = true;

        /// <inheritdoc />
        public int MtuSize { get; private set; } = DefaultMtu;

        /// <inheritdoc />
        public ConnectionState Status => status;

        internal BleRadio Radio { get; set; }

        /// <summary>
        /// Delivers the app's writes and reads to the peripheral's owner, in order.
        /// </summary>
        internal SerialQueue ToDevice { get; } = new SerialQueue();

        /// <summary>
        /// Delivers notifications and link changes to the app, in order.
        /// </summary>
        internal SerialQueue ToApp { get; } = new SerialQueue();

        /// <summary>
        /// Adds a GATT service (or returns the one with this UUID).
        /// </summary>
        public SimulatedGattService AddService(string uuid)
        {
            lock (gate)
            {
                return services.FirstOrDefault(s => BleUuid.AreEqual(s.Uuid, uuid)) ?? AddServiceInstance(uuid);
            }
        }

        /// <summary>
        /// Adds another instance of a GATT service beside those with its UUID (as a device whose
        /// units each offer the service).
        /// </summary>
        public SimulatedGattService AddServiceInstance(string uuid)
        {
            lock (gate)
            {
                var service = new SimulatedGattService(this, uuid);
                services.Add(service);
                return service;
            }
        }

        /// <summary>
        /// Removes a GATT service, as a device does when it changes its mode.
        /// </summary>
        public void RemoveService(string uuid)
        {
            lock (gate)
            {
                services.RemoveAll(s => BleUuid.AreEqual(s.Uuid, uuid));
            }
        }

        /// <summary>
        /// Drops the link from the peripheral's side.
        /// </summary>
        public void Disconnect() => LoseLink();

        /// <inheritdoc />
        public IObservable<ConnectionState> WhenStatusChanged()
            => Observable.Create<ConnectionState>(observer =>
            {
                lock (statusGate)
                {
                    observer.OnNext(status);
                    return statusChanges.Subscribe(observer);
                }
            });

        /// <inheritdoc />
        public void Connect(ConnectionConfig config = null)
        {
            if (!TryChangeStatus(ConnectionState.Disconnected, ConnectionState.Connecting))
            {
                return;
            }

            // The link comes up a moment later, as a radio's connect callback does.
            ToApp.Enqueue(() =>
            {
                if (Radio == null || !Radio.IsInRange(this))
                {
                    TryChangeStatus(ConnectionState.Connecting, ConnectionState.Disconnected);
                    return;
                }

                if (Status != ConnectionState.Connecting)
                {
                    return;
                }

                // The peripheral learns of the link before the phone reports it, so its owner is
                // ready for the first write.
                MtuSize = DefaultMtu;
                Volatile.Write(ref linkUp, 1);
                Connected?.Invoke(this, EventArgs.Empty);
                TryChangeStatus(ConnectionState.Connecting, ConnectionState.Connected);
            });
        }

        /// <inheritdoc />
        public void CancelConnection() => LoseLink();

        /// <inheritdoc />
        public bool IsMtuRequestsAvailable() => MtuRequestsAvailable;

        /// <inheritdoc />
        public IObservable<int> TryRequestMtu(int size)
            => Observable.Defer(() =>
            {
                if (!this.IsConnected())
                {
                    return Observable.Throw<int>(new InvalidOperationException($"Peripheral {Uuid} is not connected."));
                }

                MtuSize = Math.Max(DefaultMtu, Math.Min(size, MaxMtu));
                return Observable.Return(MtuSize);
            });

        /// <inheritdoc />
        public IObservable<IList<IGattService>> GetServices()
            => Observable.Defer(() =>
            {
                if (!this.IsConnected())
                {
                    return Observable.Throw<IList<IGattService>>(new InvalidOperationException($"Peripheral {Uuid} is not connected."));
                }

                // Like a radio, the discovered services arrive later on another thread.
                lock (gate)
                {
                    return Observable.Return<IList<IGattService>>(services.Cast<IGattService>().ToList(), System.Reactive.Concurrency.TaskPoolScheduler.Default);
                }
            });

        internal void LoseLink()
        {
            if (!TryChangeStatus(null, ConnectionState.Disconnected))
            {
                return;
            }

            bool wasConnected = Interlocked.Exchange(ref linkUp, 0) == 1;

            lock (gate)
            {
                foreach (SimulatedGattService service in services)
                {
                    service.DropSubscriptions();
                }
            }

            if (wasConnected)
            {
                ToApp.Enqueue(() => Disconnected?.Invoke(this, EventArgs.Empty));
            }
        }

        /// <summary>
        /// Moves the status from the expected one (any when null) to the next and tells the
        /// subscribers; false when the status was another or already the next.
        /// </summary>
        private bool TryChangeStatus(ConnectionState? expected, ConnectionState next)
        {
            lock (statusGate)
            {
                if ((expected.HasValue && status != expected.Value) || status == next)
                {
                    return false;
                }

                status = next;
                statusChanges.OnNext(next);
                return true;
            }
        }
    }
}
