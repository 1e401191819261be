using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.Device;

namespace callerio.biOnyx.Mobile.Core.DeviceCommunication.Scan
{
    /// <summary>
    /// Decoded onboarding data for a primary device and an optional secondary device. The primary
    /// features are typed for a controller and the secondary features for an identification device.
    /// </summary>
    public class BleOnboardingData
    {
        /// <summary>
        /// Gets or sets Serialnumber.
        /// </summary>
        public DeviceSerialnumber Serial { get; set; }

        /// <summary>
        /// Gets or sets DeviceOnboardingBleFlags.
        /// </summary>
        public DeviceOnboardingBleFlags OnboardingFlags { get; set; }

        /// <summary>
        /// Gets or sets Api-Version on this api version will 
        /// onboarding of connected devices will handled.
        /// </summary>
        public int ApiVersion { get; set; }

        /// <summary>
        /// Gets or sets the primary device advertisement data.
        /// </summary>
        public DeviceBleAdvData PrimDev { get; set; }

        /// <summary>
        /// Gets or sets the primary device onboarding features.
        /// </summary>
        public ControllerDeviceOnboardingFeatures PrimDevProps { get; set; }

        /// <summary>
        /// Gets or sets the secondary device advertisement data.
        /// </summary>
        public DeviceBleAdvData SecDev { get; set; }

        /// <summary>
        /// Gets or sets the secondary device onboarding features.
        /// </summary>
        public IdentificationDeviceOnboardingFeatures SecDevProps { get; set; }
    }
}
