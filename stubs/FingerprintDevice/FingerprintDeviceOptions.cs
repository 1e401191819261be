// Stands in for the factory settings of the fingerprint device: its serial number, names, firmware
// and the surroundings it sees (Wi-Fi networks in reach), from which the stand-in starts.
using System;
using System.Collections.Generic;
using System.IO;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetAvailableWifiNetworks;

namespace FingerprintDevice
{
    /// <summary>
    /// What the device is when it leaves the factory. The defaults describe a D-line fingerprint
    /// unit combined with its controller (article number 450020, the D-line controller, which
    /// leads the combination).
    /// </summary>
    public class FingerprintDeviceOptions
    {
        /// <summary>
        /// The 16-digit serial number (article number, version, week, year, postfix); the first eight
        /// digits travel in the manufacturer data, the last eight as the advertised local name. The
        /// device certificate is made for it, signed by the device CA.
        /// </summary>
        public string SerialNumber { get; set; } = "4500200125260001";

        /// <summary>
        /// The serial number of the fingerprint unit of the combination (article number 450019, the
        /// D-line fingerprint unit); the device's own serial number when it is not combined.
        /// </summary>
        public string FingerprintUnitSerialNumber { get; set; } = "4500190125260001";

        /// <summary>
        /// The GAP name of the peripheral.
        /// </summary>
        public string Name { get; set; } = "biOnyx Fingerprint";

        /// <summary>
        /// The identifier the phone knows the peripheral by; derived from the serial number when null.
        /// </summary>
        public string PeripheralUuid { get; set; }

        /// <summary>
        /// The firmware's app API version (11: notification API and local mode).
        /// </summary>
        public int ApiVersion { get; set; } = 11;

        public string SoftwareVersion { get; set; } = "3.11.0.0";

        /// <summary>
        /// When the device, while it runs the firmware it left the factory with, advertises that it
        /// needs an update over Bluetooth: "yes" from the start (the app updates it at onboarding),
        /// "onboarded" once it is onboarded or holds its system's key, as in cloud mode (as after a
        /// failed update over the internet, which the cloud's emergency update mends); never otherwise. Taken from DEVICE_BLE_UPDATE_REQUIRED.
        /// </summary>
        public string BleUpdateRequired { get; set; } = Environment.GetEnvironmentVariable("DEVICE_BLE_UPDATE_REQUIRED");

        public string HardwareVersion { get; set; } = "2";

        /// <summary>
        /// Production data of the unit: type (10 = acquisition unit), sub type, line (10 = D-line),
        /// variant (10 = Callerio), sub variant and features.
        /// </summary>
        public int ProdDevTyp { get; set; } = 10;

        public int ProdDevSubTyp { get; set; }

        public int ProdDevLine { get; set; } = 10;

        public int ProdDevVar { get; set; } = 10;

        public int ProdDevSubVar { get; set; }

        public int[] ProdDevFeats { get; set; } = { 1, 2 };

        /// <summary>
        /// Whether the fingerprint unit is combined with a controller (advertised as the
        /// secondary device); without it the fingerprint unit advertises alone.
        /// </summary>
        public bool CombinedWithController { get; set; } = true;

        public int NumberOfRelays { get; set; } = 2;

        /// <summary>
        /// Signal strength at which the phone receives the advertisement, in dBm.
        /// </summary>
        public int Rssi { get; set; } = -55;

        /// <summary>
        /// The networks the device's Wi-Fi scan finds.
        /// </summary>
        public IList<Network> VisibleWifiNetworks { get; set; } = new List<Network>
        {
            new Network { Ssid = "callerio-office", Security = "WPA2", Rssi = "-48" },
            new Network { Ssid = "callerio-guest", Security = "WPA2", Rssi = "-63" },
            new Network { Ssid = "Hallway", Security = "WPA", Rssi = "-77" },
        };

        /// <summary>
        /// The networks' passwords by their SSID; the device joins a network only with its password.
        /// </summary>
        public IDictionary<string, string> WifiPasswords { get; set; } = new Dictionary<string, string>
        {
            ["callerio-office"] = "secret-1234",
            ["callerio-guest"] = "guest-5678",
            ["Hallway"] = "hallway-9012",
        };

        /// <summary>
        /// The file the device keeps its memory in (see DeviceStateFile); null keeps it in memory only.
        /// </summary>
        public string StateFile { get; set; }

        /// <summary>
        /// The state file named by the environment variable FINGERPRINT_DEVICE_STATE, else
        /// FingerprintDevice/state.json under the user's data folder.
        /// </summary>
        public static string DefaultStateFile
            => Environment.GetEnvironmentVariable("FINGERPRINT_DEVICE_STATE") is string path && path.Length > 0
                ? path
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "FingerprintDevice", "state.json");

        /// <summary>
        /// Where the device's cloud link reaches the cloud (the cloud stand-in's address); while null,
        /// the device has no cloud link.
        /// </summary>
        public Uri CloudUri { get; set; }

        /// <summary>
        /// How many finger placements an enrollment takes.
        /// </summary>
        public int EnrollmentPlacements { get; set; } = 4;

        /// <summary>
        /// How long each enrollment step takes (the user's finger on the sensor).
        /// </summary>
        public TimeSpan EnrollmentStepDuration { get; set; } = TimeSpan.FromMilliseconds(250);
    }
}
