// Stands in for the fingerprint device's firmware update GATT services: the update information
// service of each of its units, which the app reads before a Bluetooth update (BLE generation, the
// firmware version the unit runs, production parameters, flash layout), and the firmware loader
// service it checks for.
using System;
using System.Buffers.Binary;
using System.Text;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.Device;
using Shiny.BluetoothLE.Radio;

namespace FingerprintDevice
{
    internal static class FirmwareUpdateService
    {
        public const string InformationServiceUuid = "3ed1b700-c0c9-4674-91f9-c2f0afce273c";
        public const string LoaderServiceUuid = "3ed1ba00-c0c9-4674-91f9-c2f0afce273c";
        public const string LoaderWriteCharacteristicUuid = "3ed1ba10-c0c9-4674-91f9-c2f0afce273c";
        public const string LoaderNotifyCharacteristicUuid = "3ed1ba20-c0c9-4674-91f9-c2f0afce273c";

        private const byte BleGenerationRevision = 2;
        private const short MinimalBleRevision = 1;
        private const short ColorCode = 0;
        private const short FlashSizeKb = 1024;
        private const short PageSize = 4096;
        private const short StackBootLoaderBorder = 0x2000;

        /// <summary>
        /// Where the fingerprint unit of the combination sits among the device's units (the
        /// controller, which leads the combination, at 0); the position names the unit's update channel.
        /// </summary>
        public const int FingerprintUnitPosition = 1;

        /// <summary>
        /// Adds the update information of each unit (the controller's, and the fingerprint unit's
        /// when combined) and the loader service; the information is read from the device's state at
        /// each read.
        /// </summary>
        public static void AddTo(SimulatedPeripheral peripheral, DeviceState state)
        {
            AddInformation(peripheral.AddService(InformationServiceUuid), state, 0);
            if (state.Options.CombinedWithController)
            {
                AddInformation(peripheral.AddServiceInstance(InformationServiceUuid), state, FingerprintUnitPosition);
            }

            SimulatedGattService loader = peripheral.AddService(LoaderServiceUuid);
            loader.AddCharacteristic(LoaderWriteCharacteristicUuid);
            loader.AddCharacteristic(LoaderNotifyCharacteristicUuid);
        }

        /// <summary>
        /// Whether the device advertises that it needs an update over Bluetooth (see
        /// <see cref="FingerprintDeviceOptions.BleUpdateRequired"/>). Call under the state's lock.
        /// </summary>
        public static bool IsBleUpdateRequired(DeviceState state)
        {
            string required = state.Options.BleUpdateRequired?.Trim().ToLowerInvariant();
            bool factoryFirmware = state.SoftwareVersion == state.Options.SoftwareVersion;
            bool onboarded = state.IsOnboarded || state.SystemKey != null;
            return factoryFirmware && (required == "yes" || (required == "onboarded" && onboarded));
        }

        private static void AddInformation(SimulatedGattService information, DeviceState state, int position)
        {
            information.AddCharacteristic("3ed1b701-c0c9-4674-91f9-c2f0afce273c").ReadHandler = () => new[] { BleGenerationRevision };
            information.AddCharacteristic("3ed1b702-c0c9-4674-91f9-c2f0afce273c").ReadHandler = () => Ascii(state, s => SoftwareVersion(s, position));
            information.AddCharacteristic("3ed1b703-c0c9-4674-91f9-c2f0afce273c").ReadHandler = () => ProductionParameters(state, position);
            information.AddCharacteristic("3ed1b704-c0c9-4674-91f9-c2f0afce273c").ReadHandler = () => Ascii(state, s => SoftwareVersion(s, position));
            information.AddCharacteristic("3ed1b705-c0c9-4674-91f9-c2f0afce273c").ReadHandler = () => Int16(MinimalBleRevision);
            information.AddCharacteristic("3ed1b706-c0c9-4674-91f9-c2f0afce273c").ReadHandler = () => Int16(ColorCode);
            information.AddCharacteristic("3ed1b707-c0c9-4674-91f9-c2f0afce273c").ReadHandler = () => Int16(FlashSizeKb);
            information.AddCharacteristic("3ed1b708-c0c9-4674-91f9-c2f0afce273c").ReadHandler = () => Int16(PageSize);
            information.AddCharacteristic("3ed1b709-c0c9-4674-91f9-c2f0afce273c").ReadHandler = () => Int16(StackBootLoaderBorder);
        }

        /// <summary>
        /// The firmware version the unit at the position runs. Call under the state's lock.
        /// </summary>
        public static string SoftwareVersion(DeviceState state, int position)
            => position == FingerprintUnitPosition ? state.FingerprintUnitSoftwareVersion : state.SoftwareVersion;

        private static byte[] Ascii(DeviceState state, Func<DeviceState, string> read)
        {
            lock (state.Gate)
            {
                return Encoding.ASCII.GetBytes(read(state) ?? string.Empty);
            }
        }

        /// <summary>
        /// Little-endian: u16 position, u16 unit type, u16 line, u16 device type, then the 16 serial
        /// digits in ASCII. The controller of a combination is at 0, its fingerprint unit at
        /// <see cref="FingerprintUnitPosition"/>; a fingerprint unit alone is at 0.
        /// </summary>
        private static byte[] ProductionParameters(DeviceState state, int position)
        {
            lock (state.Gate)
            {
                var data = new byte[24];
                bool controller = state.Options.CombinedWithController && position != FingerprintUnitPosition;
                var line = (DeviceLine)state.ProdDevLine;
                BinaryPrimitives.WriteInt16LittleEndian(data.AsSpan(0), (short)position);
                BinaryPrimitives.WriteInt16LittleEndian(data.AsSpan(2), (short)(controller ? DeviceUnitType.Controller : DeviceUnitType.Acquisition));
                BinaryPrimitives.WriteInt16LittleEndian(data.AsSpan(4), (short)line);
                BinaryPrimitives.WriteInt16LittleEndian(data.AsSpan(6), (short)(controller ? DeviceTypeEnum.DLineController : DeviceTypeEnum.DLineFingerprint));
                Encoding.ASCII.GetBytes(position == FingerprintUnitPosition ? state.FingerprintUnitSerialNumber : state.SerialNumber, data.AsSpan(8));
                return data;
            }
        }

        private static byte[] Int16(short value)
        {
            var data = new byte[2];
            BinaryPrimitives.WriteInt16LittleEndian(data, value);
            return data;
        }
    }
}
