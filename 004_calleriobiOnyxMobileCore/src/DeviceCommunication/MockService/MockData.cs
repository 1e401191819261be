/*
 * Supplies fixed mock device connections and Wi-Fi scan results from static, read-only fields that
 * are built once when the class is first used. The device list never changes between reads. The
 * Wi-Fi list property draws a new random number on every read, so repeated scans can return either
 * all eight networks or none.
 */
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.Device;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace callerio.biOnyx.Mobile.Core.DeviceCommunication.MockService
{
    /// <summary>
    /// Returns dummy data.
    /// Some methods contain dummy data that changes randomly.
    /// This is the way to test code during development
    /// </summary>
    public static class MockData
    {
        /// <summary>
        /// Sixteen-character constant device id for mocked code paths; it is independent of the
        /// generated serial numbers below.
        /// </summary>
        public const string MockDeviceId = "0123456789101112";

        /// <summary>
        /// Two simulated connections. Each pairs a primary serial number with a secondary device
        /// that has its own serial number and device type.
        /// </summary>
        private static readonly IList<IDeviceConnection> MockDeviceConnectionList = new List<IDeviceConnection>()
        {
            new DeviceConnectionMock()
            {
                // Serial numbers come from SimulatedDeviceIdGenerator.CreateSerialnumber with a
                // distinct numeric input per device, so each mock device gets its own id.
                OnboardingType = OnboardingDeviceType.SmartStationADAccessProSecondaryDevice,
                SerialNumber = SimulatedDeviceIdGenerator.CreateSerialnumber(450016).Serialnumber,
                IsSimulated = true,
                SecondaryDevice = new DeviceOverviewShortDTO()
                {
                    DeviceId = SimulatedDeviceIdGenerator.CreateSerialnumber(450012).Serialnumber,
                    DeviceType = DeviceTypeEnum.SmartStationADAccessProIoT
                },
            },
            new DeviceConnectionMock()
            {
                OnboardingType = OnboardingDeviceType.SmartStationAD + 30000,
                SerialNumber = SimulatedDeviceIdGenerator.CreateSerialnumber(450008).Serialnumber,
                IsSimulated = true,
                SecondaryDevice = new DeviceOverviewShortDTO()
                {
                    DeviceId = SimulatedDeviceIdGenerator.CreateSerialnumber(450007).Serialnumber,
                    DeviceType = DeviceTypeEnum.SmartStationADFaceVein
                },
            },
        };

        /// <summary>
        /// Hands out the same underlying list and connection objects on every read, so any change a
        /// caller makes to a connection is seen by later readers.
        /// </summary>
        public static IEnumerable<IDeviceConnection> DeviceConnectionList => MockDeviceConnectionList;

        /// <summary>
        /// Eight fixed networks that cover every security mode and strength used here, including
        /// one unsecured and one with a Bad signal.
        /// </summary>
        private static readonly IList<WifiInfo> MockWifiInfoList = new List<WifiInfo>()
        {
            new WifiInfo()
            {
                // The SSID values are only display strings for the scan results; none of this code
                // parses them.
                Ssid = "Mein Heimnetzwerk",
                Security = Shared.Models.DTO.Device.NetworkSecurity.Wpa2Personal,
                ConnectionStrength = Shared.Models.IoT.ConnectionStrength.Excellent,
            },
            new WifiInfo()
            {
                Ssid = "A1B0CD887",
                Security = Shared.Models.DTO.Device.NetworkSecurity.Wpa2Personal,
                ConnectionStrength = Shared.Models.IoT.ConnectionStrength.Good,
            },
            new WifiInfo()
            {
                Ssid = "Wpa3Psk Wifi",
                Security = Shared.Models.DTO.Device.NetworkSecurity.Wpa3Personal,
                ConnectionStrength = Shared.Models.IoT.ConnectionStrength.Good,
            },
            new WifiInfo()
            {
                Ssid = "WpaWpa2Psk Wifi",
                Security = Shared.Models.DTO.Device.NetworkSecurity.WpaWpa2Personal,
                ConnectionStrength = Shared.Models.IoT.ConnectionStrength.Good,
            },
            new WifiInfo()
            {
                Ssid = "Wpa2Wpa3Psk Network",
                Security = Shared.Models.DTO.Device.NetworkSecurity.Wpa2Wpa3Personal,
                ConnectionStrength = Shared.Models.IoT.ConnectionStrength.Good,
            },
            new WifiInfo()
            {
                Ssid = "Too_Far_Away",
                Security = Shared.Models.DTO.Device.NetworkSecurity.Wpa2Personal,
                ConnectionStrength = Shared.Models.IoT.ConnectionStrength.Bad,
            },
            new WifiInfo()
            {
                Ssid = "frEE_wiFI_SECURE_noNSA",
                Security = Shared.Models.DTO.Device.NetworkSecurity.Unsecure,
                ConnectionStrength = Shared.Models.IoT.ConnectionStrength.Excellent,
            },
            new WifiInfo()
            {
                Ssid = "Wpa2 Average Network",
                Security = Shared.Models.DTO.Device.NetworkSecurity.Wpa2Personal,
                ConnectionStrength = Shared.Models.IoT.ConnectionStrength.Average,
            },
        };
        /// <summary>
        /// GetInt32(1, 25) yields 1 to 24 with the upper bound excluded. Values 1 to 19 (19 of 24)
        /// return the full list, and values 20 to 24 (5 of 24) return a new empty list, which
        /// simulates a scan that found no networks.
        /// </summary>
        public static IEnumerable<WifiInfo> WifiInfoList => RandomNumberGenerator.GetInt32(1, 25) < 20
            ? MockWifiInfoList
            : new List<WifiInfo>();
    }
}
