using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.Device;
using System.Collections.Generic;
using System.Linq;

namespace callerio.biOnyx.Mobile.Core.DeviceCommunication.Scan
{
    /// <summary>
    /// The firmware update services of all chips of a device. The controller and the acquisition
    /// device (the reader) may each have more than one chip; their versions should match.
    /// </summary>
    public sealed class BleFirmwareUpdateInformation
    {
        public IReadOnlyList<BleFirmwareUpdateProperties> BleFirmwareUpdateProperties { get; }

        public BleFirmwareUpdateInformation(IEnumerable<BleFirmwareUpdateProperties> bleFirmwareUpdateProperties)
        {
            BleFirmwareUpdateProperties = (bleFirmwareUpdateProperties ?? Enumerable.Empty<BleFirmwareUpdateProperties>()).ToList();
        }

        private IEnumerable<BleFirmwareUpdateProperties> Controllers => BleFirmwareUpdateProperties.Where(x => x.UnitType == DeviceUnitType.Controller);

        private IEnumerable<BleFirmwareUpdateProperties> AcquisitionDevices => BleFirmwareUpdateProperties.Where(x => x.UnitType == DeviceUnitType.Acquisition);

        public string GetControllerVersion() => Controllers.FirstOrDefault()?.LastVersionApi;

        public string GetControllerProductionSerial() => Controllers.FirstOrDefault()?.ProductionSerial;

        public DeviceTypeEnum GetControllerDeviceType() => Controllers.FirstOrDefault()?.ProductionParameters?.DeviceType ?? default;

        public string GetAcquisitionDeviceVersion() => AcquisitionDevices.FirstOrDefault()?.LastVersionApi;

        public string GetAcquisitionDeviceProductionSerial() => AcquisitionDevices.FirstOrDefault()?.ProductionSerial;

        public DeviceTypeEnum GetAcquisitionDeviceDeviceType() => AcquisitionDevices.FirstOrDefault()?.ProductionParameters?.DeviceType ?? default;

        /// <summary>
        /// True when every controller chip runs the same version (also with none or one).
        /// </summary>
        public bool AreControllerVersionsEqual() => Controllers.Select(x => x.LastVersionApi).Distinct().Count() <= 1;

        public bool AreAcquisitionVersionsEqual() => AcquisitionDevices.Select(x => x.LastVersionApi).Distinct().Count() <= 1;

        /// <summary>
        /// The line of the controller, else of the first chip that knows it.
        /// </summary>
        public DeviceLine GetDeviceLine()
        {
            return Controllers.Concat(BleFirmwareUpdateProperties)
                .Select(x => x.ProductionParameters?.DeviceLine ?? DeviceLine.Unknown)
                .FirstOrDefault(x => x != DeviceLine.Unknown);
        }
    }
}
