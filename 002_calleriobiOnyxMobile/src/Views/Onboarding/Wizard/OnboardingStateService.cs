using System.Collections.Generic;
using callerio.biOnyx.Mobile.Common;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Shared.Models.DTO.Device;

namespace callerio.biOnyx.Mobile.Views.Onboarding.Wizard
{
    /// <summary>
    /// State service of the onboarding wizard
    /// </summary>
    public class OnboardingStateService : IOnboardingStateService
    {
        /// <summary>
        /// Gets or sets the onboarding state the wizard is currently in
        /// </summary>
        /// <value>
        /// The state of the current onboarding.
        /// </value>
        public OnboardingState CurrentOnboardingState { get; set; }

        /// <summary>
        /// Gets or sets the selected device.
        /// </summary>
        public IDeviceConnection SelectedDevice { get; set; }

        /// <summary>
        /// Gets or sets the selected device connection with the current LM value
        /// </summary>
        public IDeviceConnection SelectedDeviceComfortModeRequired { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [replacement mode]. if true then this is no regular onboarding process, but a replacement process
        /// </summary>
        public bool ReplacementMode { get; set; }

        /// <summary>
        /// Gets or sets the replaced primary device. Has to be set beforehand the replacement of a device.
        /// </summary>
        public CreateDeviceDTO PrimaryReplacedDevice { get; set; }

        /// <summary>
        /// Gets or sets the replaced secondary device. Has to be set beforehand the replacement of a device.
        /// </summary>
        public List<CreateDeviceDTO> SecondaryReplacedDevice { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the system key got changed automatically during onboarding.
        /// </summary>
        /// <value>
        /// <c>true</c> if system key was changed; otherwise, <c>false</c>.
        /// </value>
        public bool DidSystemKeyChangeDuringOnboarding { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the device is connected by using the corresponding wifi ssid via BLE.
        /// If this is set to true, it will switch into an update process mode (e.g. command processor, ...).
        /// Otherwise, it will switch back to the normal operating mode.
        /// </summary>
        /// <value>
        /// <c>true</c> if it should serve the update process via Ble; otherwise, <c>false</c>.
        /// </value>
        public bool ChangeWifiViaBleMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the device is connected by using the corresponding wifi ssid in cloud.
        /// If this is set to true, it will provide all information in cloud id way, e.g. use corresponding names, etc.
        /// Otherwise, it will switch back to BLE production type device via DeviceCommunication transport.
        /// </summary>
        /// <value>
        /// <c>true</c> if it should serve the update process via cloud; otherwise, <c>false</c>.
        /// </value>
        public bool ChangeWifiViaCloudMode { get; set; }

        /// <summary>
        /// Gets or sets the device name of the primary device (when cloud id is available, but device is offline at the moment).
        /// </summary>
        public string PrimaryDeviceName { get; set; }

        /// <summary>
        /// Gets or sets the device name of the secondary device (when cloud id is available, but device is offline at the moment).
        /// </summary>
        public string SecondaryDeviceName { get; set; }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public void Reset()
        {
            // Returns the wizard to its starting point. SelectedDeviceComfortModeRequired,
            // PrimaryDeviceName and SecondaryDeviceName are not touched here.
            CurrentOnboardingState = OnboardingState.Unknown;
            // Only drops the reference. It does not disconnect; ExitOnboardingAsync disconnects
            // before calling Reset.
            SelectedDevice = null;
            // Clearing the mode flags keeps a later onboarding from taking replacement or
            // Wifi-change branches in the wizard.
            ReplacementMode = false;
            PrimaryReplacedDevice = null;
            SecondaryReplacedDevice = null;
            DidSystemKeyChangeDuringOnboarding = false;
            ChangeWifiViaBleMode = false;
            ChangeWifiViaCloudMode = false;
        }
    }
}
