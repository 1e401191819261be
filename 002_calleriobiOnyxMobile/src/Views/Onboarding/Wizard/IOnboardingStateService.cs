using System.Collections.Generic;
using callerio.biOnyx.Mobile.Common;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Shared.Models.DTO.Device;

namespace callerio.biOnyx.Mobile.Views.Onboarding.Wizard
{
    /// <summary>
    /// State shared by the parts of the onboarding wizard.
    /// </summary>
    public interface IOnboardingStateService
    {
        /// <summary>
        /// Gets or sets the onboarding state the wizard is currently in
        /// </summary>
        OnboardingState CurrentOnboardingState { get; set; }

        IDeviceConnection SelectedDevice { get; set; }

        IDeviceConnection SelectedDeviceComfortModeRequired { get; set; }

        bool ReplacementMode { get; set; }

        CreateDeviceDTO PrimaryReplacedDevice { get; set; }

        List<CreateDeviceDTO> SecondaryReplacedDevice { get; set; }

        bool DidSystemKeyChangeDuringOnboarding { get; set; }

        bool ChangeWifiViaBleMode { get; set; }

        bool ChangeWifiViaCloudMode { get; set; }

        string PrimaryDeviceName { get; set; }

        string SecondaryDeviceName { get; set; }

        /// <summary>
        /// Clears the state for a new onboarding.
        /// </summary>
        void Reset();
    }
}
