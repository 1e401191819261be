using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Shared.Device;

namespace callerio.biOnyx.Shared.Models.DTO.FirmwareRollout
{    
    /// <summary>
    /// Outcome of resolving a device id into either one standalone device or a primary/secondary
    /// combi pair.
    /// </summary>
    public class ResolvedDeviceResult
    {
        /// <summary>
        /// Was the operation sucessfull (ignore IsCombiDevice and Primary as they are not set if Result is false).
        /// </summary>
        public bool Result { get; set; }

        /// <summary>
        /// Is true if this is a combi device. If so, Primary AND Secondary are valid devices.
        /// </summary>
        public bool IscombiDevice { get; set; }

        /// <summary>
        /// If IscombiDevice is false, this is the single device. If it is true, even at Result == false, 
        /// this is the primary device.
        /// </summary>
        public ResolvedDevice Primary { get; set; }

        /// <summary>
        /// Only valid for combi devices, null in any other case, not even set in the object.
        /// </summary>
        public ResolvedDevice Secondary { get; set; }

        public ResolvedDeviceResult()
        {
            
        }

        public ResolvedDeviceResult(bool result, bool iscombiDevice, ResolvedDevice primary, ResolvedDevice secondary)
        {
            Result = result;
            IscombiDevice = iscombiDevice;
            Primary = primary;
            Secondary = secondary;
        }

        /// <summary>
        /// Do we have a valid resolve result.
        /// </summary>
        /// <returns>True: All is ok and in place.</returns>
        public bool IsValid()
        {
            // When Result is false, the device fields are not inspected at all, so an error result
            // is never valid.
            if (!Result) return false;                   

            // A standalone result checks only Primary; Secondary is expected to be null here.
            if (IscombiDevice == false)
            {
                return Primary.IsValid();
            }

            // A combi result needs both devices valid. One invalid half makes the whole pair
            // invalid.
            return Primary.IsValid() && Secondary.IsValid();
        }
        
        public override string ToString()
        {
            return $"{{{nameof(Result)}={Result}, {nameof(IscombiDevice)}={IscombiDevice}, " +
                $"{nameof(Primary)}={Primary}, {nameof(Secondary)}={Secondary}}}";            
        }

        /// <summary>
        /// Create an object signaling an error.
        /// </summary>
        /// <returns>A device resolve result with an error inside.</returns>
        public static ResolvedDeviceResult CreateError()
        {
            // Error results carry no devices, matching the rule that Primary and Secondary are
            // ignored when Result is false.
            return new ResolvedDeviceResult(false, false, null, null);
        }

        /// <summary>
        /// Create a device result object for a standalone device lacking any secondary device, 
        /// the device type is determined from the given id.
        /// </summary>
        /// <param name="deviceId">The device id in short form.</param>
        /// <param name="type">The type determined for this device.</param>
        /// <returns>A valid ResolvedDeviceResult object.</returns>
        public static ResolvedDeviceResult CreateStandaloneDevice(string deviceId, DeviceTypeEnum type)
        {
            // The short id is turned into a serial number with Create(deviceId, false). IsValid
            // still depends on that serial and on the given type not being Unkown.
            return new ResolvedDeviceResult(true, false, 
                new ResolvedDevice(DeviceSerialnumber.Create(deviceId, false), type), 
                null);
        }

        /// <summary>
        /// Create a device result object for a combi device.
        /// </summary>
        /// <param name="primaryId">The device id of the primary device in short form.</param>
        /// <param name="primaryType">The type determined for this device.</param>
        /// <param name="secondaryId">The device id of the secondary device in short form.</param>
        /// <param name="secondaryType">The type determined for this device.</param>
        /// <returns>A valid ResolvedDeviceResult object.</returns>
        public static ResolvedDeviceResult CreateCombiDevice(string primaryId, DeviceTypeEnum primaryType, string secondaryId, 
            DeviceTypeEnum secondaryType)
        {
            // Both ids are converted the same way as for a standalone device. Which device is
            // primary is decided by the caller's argument order.
            return new ResolvedDeviceResult(true, true,
                new ResolvedDevice(DeviceSerialnumber.Create(primaryId, false), primaryType),
                new ResolvedDevice(DeviceSerialnumber.Create(secondaryId, false), secondaryType));
        }        
    }
}
