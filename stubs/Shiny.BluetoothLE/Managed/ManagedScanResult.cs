// Stands in for Shiny.BluetoothLE.Managed's ManagedScanResult (one peripheral as last seen by a scan).
using System;

namespace Shiny.BluetoothLE.Managed
{
    /// <summary>
    /// Holds one peripheral's latest advertisement, copied in by Update on each sweep; missing
    /// service data becomes an empty array, and IsConnected reads the peripheral's live status.
    /// </summary>
    public class ManagedScanResult
    {
        public ManagedScanResult(IPeripheral peripheral)
        {
            Peripheral = peripheral;
        }

        public IPeripheral Peripheral { get; }

        public string Uuid => Peripheral.Uuid;

        public string Name => Peripheral.Name;

        public bool IsConnected => Peripheral.IsConnected();

        public string LocalName { get; internal set; }

        public int Rssi { get; internal set; }

        public bool? IsConnectable { get; internal set; }

        public int? TxPower { get; internal set; }

        public DateTimeOffset LastSeen { get; internal set; }

        public ManufacturerData ManufacturerData { get; internal set; }

        public string[] ServiceUuids { get; internal set; } = Array.Empty<string>();

        public AdvertisementServiceData[] ServiceData { get; internal set; } = Array.Empty<AdvertisementServiceData>();

        internal void Update(AdvertisementData advertisement, DateTimeOffset seen)
        {
            LocalName = advertisement.LocalName;
            Rssi = advertisement.Rssi;
            IsConnectable = advertisement.IsConnectable;
            TxPower = advertisement.TxPower;
            ManufacturerData = advertisement.ManufacturerData;
            ServiceUuids = advertisement.ServiceUuids;
            ServiceData = advertisement.ServiceData ?? Array.Empty<AdvertisementServiceData>();
            LastSeen = seen;
        }
    }
}
