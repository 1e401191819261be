using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.Device;
using System;

namespace callerio.biOnyx.Mobile.Core.DeviceCommunication.Scan
{
    /// <summary>
    /// The firmware update service of one chip, read over BLE. Fields that were not read hold -1
    /// or null.
    /// </summary>
    public sealed class BleFirmwareUpdateProperties
    {
        /// <summary>
        /// Stands for a service that could not be parsed.
        /// </summary>
        public static readonly BleFirmwareUpdateProperties Null = new BleFirmwareUpdateProperties(-1, null, null, null, -1, -1, -1, -1, -1);

        public short BleGenRevision { get; }

        /// <summary>
        /// The firmware version the chip runs, as the service reports it.
        /// </summary>
        public string LastVersionApi { get; }

        public ProductionParameters ProductionParameters { get; }

        public Version LastValidationChainUwVersion { get; }

        public short MinimalBleRevision { get; }

        public short ColorCode { get; }

        public short FlashSize { get; }

        public short PageSize { get; }

        public short StackBootLoaderBorder { get; }

        /// <summary>
        /// The chip's place in the device; -1 without production parameters.
        /// </summary>
        public int Position => ProductionParameters?.Position ?? -1;

        public string ProductionSerial => ProductionParameters?.ProductionSerial;

        public DeviceUnitType UnitType => ProductionParameters?.UnitType ?? DeviceUnitType.Unknown;

        public BleFirmwareUpdateProperties(
            short bleGenRevision,
            string lastVersionApi,
            ProductionParameters productionParameters,
            Version lastValidationChainUwVersion,
            short minimalBleRevision,
            short colorCode,
            short flashSize,
            short pageSize,
            short stackBootLoaderBorder)
        {
            BleGenRevision = bleGenRevision;
            LastVersionApi = lastVersionApi;
            ProductionParameters = productionParameters;
            LastValidationChainUwVersion = lastValidationChainUwVersion;
            MinimalBleRevision = minimalBleRevision;
            ColorCode = colorCode;
            FlashSize = flashSize;
            PageSize = pageSize;
            StackBootLoaderBorder = stackBootLoaderBorder;
        }
    }
}
