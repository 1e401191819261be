/*
 * Pairs a device serial number with its device type as the result of resolving one device. IsValid
 * requires both to be usable.
 */
using System;
using callerio.biOnyx.Shared.Device;

namespace callerio.biOnyx.Shared.Models.DTO.FirmwareRollout
{
    /// <summary>
    /// This is the resolve result for a single device.
    /// </summary>
    public class ResolvedDevice
    {
        public DeviceSerialnumber DeviceId { get; set; }

        public DeviceTypeEnum DeviceType { get; set; }

        public ResolvedDevice()
        {
            
        }

        public ResolvedDevice(DeviceSerialnumber deviceId, DeviceTypeEnum deviceType)
        {
            DeviceId = deviceId;
            DeviceType = deviceType;
        }        

        /// <summary>
        /// Short-circuits on a null DeviceId before calling its IsValid. The type must be a
        /// declared member other than Unkown, so an integer cast outside the enum fails.
        /// </summary>
        public bool IsValid()
        {
            return DeviceId != null && DeviceId.IsValid() && Enum.IsDefined(typeof(DeviceTypeEnum), DeviceType) && 
                DeviceType != DeviceTypeEnum.Unkown;
        }

        public override string ToString()
        {
            return $"{{{nameof(DeviceId)}={DeviceId}, {nameof(DeviceType)}={DeviceType}}}";            
        }
    }
}
