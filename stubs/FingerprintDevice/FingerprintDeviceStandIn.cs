// Stands in for the fingerprint device as the phone's Bluetooth radio sees it: a peripheral that
// advertises its serial number and state, offers the device's serial-link GATT service and, on
// each connection, speaks the device side of the app's protocol over it; once it knows the cloud's
// address, it answers the app's direct messages through the cloud too. The host plugs it into the radio
// with PlugIn.
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Shiny.BluetoothLE.Radio;

namespace FingerprintDevice
{
    public sealed class FingerprintDeviceStandIn : IDisposable
    {
        /// <summary>
        /// The device's serial-link service and its characteristics: the app writes to the first and
        /// is notified on the second.
        /// </summary>
        public const string SerialLinkServiceUuid = "3ed1b200-c0c9-4674-91f9-c2f0afce273c";
        public const string WriteCharacteristicUuid = "3ed1b210-c0c9-4674-91f9-c2f0afce273c";
        public const string NotifyCharacteristicUuid = "3ed1b220-c0c9-4674-91f9-c2f0afce273c";

        private readonly object gate = new object();
        private readonly BleRadio radio;
        private readonly ILoggerFactory loggerFactory;
        private readonly X509Certificate2 certificate;
        private readonly DeviceCommandHandler commands;
        private readonly SimulatedGattCharacteristic writeCharacteristic;
        private readonly SimulatedGattCharacteristic notifyCharacteristic;
        private readonly DeviceCloudLink cloudLink;
        private DeviceLinkSession session;
        private string stateServiceUuid;

        private FingerprintDeviceStandIn(BleRadio radio, FingerprintDeviceOptions options, ILoggerFactory loggerFactory)
        {
            this.radio = radio ?? throw new ArgumentNullException(nameof(radio));
            this.loggerFactory = loggerFactory ?? NullLoggerFactory.Instance;
            State = new DeviceState(options ?? new FingerprintDeviceOptions());
            DeviceStateFile.Load(State);
            certificate = DeviceCertificates.CreateDeviceCertificate(State.SerialNumber);
            commands = new DeviceCommandHandler(State, this.loggerFactory);

            Peripheral = new SimulatedPeripheral(State.Options.PeripheralUuid ?? DerivePeripheralUuid(State.SerialNumber), State.Options.Name, DeviceAdvertisement.Create(State));
            SimulatedGattService service = Peripheral.AddService(SerialLinkServiceUuid);
            writeCharacteristic = service.AddCharacteristic(WriteCharacteristicUuid);
            notifyCharacteristic = service.AddCharacteristic(NotifyCharacteristicUuid);
            FirmwareUpdateService.AddTo(Peripheral, State);
            Peripheral.Connected += OnConnected;
            Peripheral.Disconnected += OnDisconnected;
            stateServiceUuid = DeviceAdvertisement.GetServiceUuid(State);
            Peripheral.AddService(stateServiceUuid);
            State.AdvertisedStateChanged += OnAdvertisedStateChanged;
            cloudLink = new DeviceCloudLink(State, commands, this.loggerFactory);
        }

        /// <summary>
        /// The peripheral the app finds and connects to.
        /// </summary>
        public SimulatedPeripheral Peripheral { get; }

        /// <summary>
        /// What the device holds (lock <see cref="DeviceState.Gate"/> to read it).
        /// </summary>
        public DeviceState State { get; }

        public string SerialNumber => State.SerialNumber;

        /// <summary>
        /// Brings a new fingerprint device into the radio's range.
        /// </summary>
        public static FingerprintDeviceStandIn PlugIn(BleRadio radio, FingerprintDeviceOptions options = null, ILoggerFactory loggerFactory = null)
        {
            var device = new FingerprintDeviceStandIn(radio, options, loggerFactory);
            radio.AddPeripheral(device.Peripheral);
            return device;
        }

        /// <summary>
        /// Takes the device out of range.
        /// </summary>
        public void Dispose()
        {
            radio.RemovePeripheral(Peripheral);
            Peripheral.Connected -= OnConnected;
            Peripheral.Disconnected -= OnDisconnected;
            EndSession();
            cloudLink.Dispose();
            certificate.Dispose();
        }

        private void OnConnected(object sender, EventArgs e)
        {
            lock (gate)
            {
                session?.Dispose();
                session = new DeviceLinkSession(Peripheral, writeCharacteristic, notifyCharacteristic, certificate, State, commands, loggerFactory);
                session.Start();
            }
        }

        private void OnDisconnected(object sender, EventArgs e) => EndSession();

        /// <summary>
        /// A change of mode changes what the device advertises and the service of its state in its
        /// GATT table (the app waits for the local mode service after local-mode onboarding, on the
        /// same connection).
        /// </summary>
        private void OnAdvertisedStateChanged(object sender, EventArgs e)
        {
            lock (State.Gate)
            {
                Peripheral.Advertisement = DeviceAdvertisement.Create(State);
                string serviceUuid = DeviceAdvertisement.GetServiceUuid(State);
                if (serviceUuid != stateServiceUuid)
                {
                    Peripheral.RemoveService(stateServiceUuid);
                    Peripheral.AddService(serviceUuid);
                    stateServiceUuid = serviceUuid;
                }
            }
        }

        private void EndSession()
        {
            lock (gate)
            {
                session?.Dispose();
                session = null;
            }
        }

        private static string DerivePeripheralUuid(string serialNumber)
        {
            byte[] hash = SHA256.HashData(Encoding.ASCII.GetBytes("fingerprint-device:" + serialNumber));
            return new Guid(hash.AsSpan(0, 16)).ToString();
        }
    }
}
