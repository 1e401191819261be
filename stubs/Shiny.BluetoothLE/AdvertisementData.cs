// Part of the Shiny.BluetoothLE stand-in: what a peripheral on the in-process radio advertises
// (set by the peripheral's owner, read by the scanner into ManagedScanResult).
using System;
using System.Linq;

namespace Shiny.BluetoothLE
{
    public class AdvertisementData
    {
        private string[] serviceUuids = Array.Empty<string>();

        /// <summary>
        /// The local name field of the advertisement.
        /// </summary>
        public string LocalName { get; set; }

        /// <summary>
        /// The signal strength at which the phone receives the advertisement, in dBm.
        /// </summary>
        public int Rssi { get; set; } = -50;

        public bool IsConnectable { get; set; } = true;

        public int? TxPower { get; set; }

        public ManufacturerData ManufacturerData { get; set; }

        public string[] ServiceUuids
        {
            get => serviceUuids;
            set => serviceUuids = (value ?? Array.Empty<string>()).Select(BleUuid.Normalize).ToArray();
        }

        public AdvertisementServiceData[] ServiceData { get; set; } = Array.Empty<AdvertisementServiceData>();
    }
}
