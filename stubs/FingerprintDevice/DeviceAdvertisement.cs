// Stands in for the fingerprint device's Bluetooth advertisement: the service UUID of its state,
// the second half of its serial number as local name and the version 2 manufacturer data that
// the app's scan parser reads.
using System;
using System.Buffers.Binary;
using System.Text;
using callerio.biOnyx.Shared.Models.Device;
using Shiny.BluetoothLE;

namespace FingerprintDevice
{
    internal static class DeviceAdvertisement
    {
        /// <summary>
        /// Advertised while the device waits to be onboarded.
        /// </summary>
        public const string OnboardingServiceUuid = "3ed1b400-c0c9-4674-91f9-c2f0afce273c";

        /// <summary>
        /// Advertised by a device onboarded in cloud mode (the app reaches it to change its Wi-Fi).
        /// </summary>
        public const string ChangeWifiServiceUuid = "3ed1b900-c0c9-4674-91f9-c2f0afce273c";

        /// <summary>
        /// Advertised by a device onboarded in local mode.
        /// </summary>
        public const string LocalModeServiceUuid = "3ed1bb00-c0c9-4674-91f9-c2f0afce273c";

        /// <summary>
        /// The company identifier of the manufacturer data.
        /// </summary>
        public const ushort CompanyId = 0x0A7B;

        public static AdvertisementData Create(DeviceState state)
        {
            lock (state.Gate)
            {
                string serial = state.SerialNumber;
                return new AdvertisementData
                {
                    LocalName = serial.Substring(8, 8),
                    Rssi = state.Options.Rssi,
                    IsConnectable = true,
                    ServiceUuids = new[] { GetServiceUuid(state) },
                    ManufacturerData = new ManufacturerData(CompanyId, CreateManufacturerData(state)),
                };
            }
        }

        /// <summary>
        /// The service of the device's state: onboarding, local mode or cloud mode. Call under the
        /// state's lock.
        /// </summary>
        public static string GetServiceUuid(DeviceState state)
        {
            if (!state.IsOnboarded)
            {
                return OnboardingServiceUuid;
            }

            return state.IsLocalMode ? LocalModeServiceUuid : ChangeWifiServiceUuid;
        }

        /// <summary>
        /// Big-endian: u16 flags, u16 API version, primary device (u16 unit type, u16 line, u16
        /// variant, u8 flags), secondary device (the same), then the first eight serial digits in
        /// ASCII; 26 bytes.
        /// </summary>
        private static byte[] CreateManufacturerData(DeviceState state)
        {
            var data = new byte[26];
            // The device offers its firmware update services, so an update over Bluetooth is possible.
            var flags = DeviceOnboardingBleFlags.BleUpdatePossible;
            if (state.Options.CombinedWithController)
            {
                flags |= DeviceOnboardingBleFlags.DLineCombiFingerprint;
            }

            if (FirmwareUpdateService.IsBleUpdateRequired(state))
            {
                flags |= DeviceOnboardingBleFlags.BleUpdateRequired;
            }

            var line = (DeviceLine)state.ProdDevLine;
            var variant = (DeviceVariant)state.ProdDevVar;
            BinaryPrimitives.WriteUInt16BigEndian(data.AsSpan(0), (ushort)flags);
            BinaryPrimitives.WriteInt16BigEndian(data.AsSpan(2), (short)state.Options.ApiVersion);
            if (state.Options.CombinedWithController)
            {
                // The controller leads the combination; the fingerprint unit is its second device.
                WriteDevice(data.AsSpan(4), DeviceUnitType.Controller, line, variant);
                WriteDevice(data.AsSpan(11), DeviceUnitType.Acquisition, line, variant);
            }
            else
            {
                WriteDevice(data.AsSpan(4), DeviceUnitType.Acquisition, line, variant);
                WriteDevice(data.AsSpan(11), DeviceUnitType.Unknown, DeviceLine.Unknown, DeviceVariant.Unknown);
            }

            Encoding.ASCII.GetBytes(state.SerialNumber.Substring(0, 8), data.AsSpan(18));
            return data;
        }

        private static void WriteDevice(Span<byte> target, DeviceUnitType unitType, DeviceLine line, DeviceVariant variant)
        {
            BinaryPrimitives.WriteInt16BigEndian(target, (short)unitType);
            BinaryPrimitives.WriteInt16BigEndian(target.Slice(2), (short)line);
            BinaryPrimitives.WriteInt16BigEndian(target.Slice(4), (short)variant);
            target[6] = 0;
        }
    }
}
