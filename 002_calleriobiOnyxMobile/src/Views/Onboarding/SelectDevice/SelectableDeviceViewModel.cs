using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Shared.Device;
using Prism.Mvvm;

namespace callerio.biOnyx.Mobile.Views.Onboarding.SelectDevice
{
    public class SelectableDeviceViewModel : BindableBase
    {
        private readonly bool ignoreChargeablePlusMode;

        public IDeviceConnection DeviceConnection { get; }

        /// <summary>
        /// A device that needs comfort mode but lacks local mode support opens further information
        /// instead of continuing onboarding.
        /// </summary>
        public ICommand CardClickCommand => IsComfortmodeRequired ? FurtherInfoCommand : ContinueOnboardingCommand;

        public ICommand FurtherInfoCommand { get; set; }

        public ICommand ContinueOnboardingCommand { get; set; }

        public OnboardingMode OnboardingMode { get; set; }

        /// <summary>
        /// Evaluated on every read from the current OnboardingMode and connection, not cached.
        /// </summary>
        public bool IsComfortmodeRequired =>
            OnboardingMode == OnboardingMode.Comfort &&
            !DeviceConnection.IsLocalmodeSupported;

        /// <summary>
        /// Used to check if local mode confirmation is required (chargeable plus mode is enabled).
        /// </summary>
        public bool IsLocalmodeRequired =>
            OnboardingMode == OnboardingMode.Local &&
            DeviceConnection.IsChargeablePlusMode &&
            !ignoreChargeablePlusMode;

        public string DeviceImage { get; }

        /// <summary>
        /// Depending on the type of device connection, the formatted serial number or simulation text is shown.
        /// </summary>
        public string Title
        {
            get
            {
                // The resource key is the enum name. If no translation exists, this can be null,
                // and the branches below then append to or replace it.
                var type = Translations.ResourceManager.GetString(DeviceConnection.OnboardingType.ToString());

                // A D-Line controller that is not a combi is labelled as a gateway, overriding the
                // translated type name. The Torredex check comes before the simulation check, so a
                // simulated Torredex still shows its serial number.
                if (DeviceConnection.OnboardingType.Equals(OnboardingDeviceType.DLineController) && !DeviceConnection.IsCombi)
                {
                    type = Translations.Gateway;
                    type += ": " + FormatSerial(DeviceConnection.SerialNumber);
                }
                else if (DeviceConnection.IsTorredex)
                {
                    type = Translations.TorredexFingerprint;
                    type += ": " + FormatSerial(DeviceConnection.SerialNumber);
                }
                else if (DeviceConnection.IsSimulated)
                {
                    // A simulated device gets a suffix instead of a serial number.
                    type += " (simuliert)";
                }
                else
                {
                    type += ": " + FormatSerial(DeviceConnection.SerialNumber);
                }

                return type;
            }
        }

        public SelectableDeviceViewModel(IDeviceConnection deviceConnection, bool ignoreChargeablePlusMode = false)
        {
            DeviceConnection = deviceConnection ?? throw new ArgumentNullException(nameof(deviceConnection));

            this.ignoreChargeablePlusMode = ignoreChargeablePlusMode;

            // Computed once at construction, so later changes to the connection's type or flags
            // don't update the image.
            DeviceImage = GetDeviceImage();
        }

        /// <summary>
        /// Creates a formatted serial number by inserting dashes into a 16 character serial.
        /// </summary>
        [SuppressMessage("Globalization", "CA1310:Specify StringComparison for correctness", Justification = "Circular reference")]
        [SuppressMessage("Performance", "CA1307:Specify StringComparison for clarity", Justification = "Circular reference")]
        string FormatSerial(string serial)
        {
            // Only 16-character serials are formatted; any other length is returned unchanged. A
            // null serial throws here.
            if (serial.Length != 16)
            {
                return serial;
            }

            // Dashes are inserted from the rightmost position first, so earlier inserts don't
            // shift later indices. For example, "ABCDEF0123456789" becomes "ABCDEF-01-2345-6789".
            var formattedSerial = serial.Insert(12, "-");
            formattedSerial = formattedSerial.Insert(8, "-");
            formattedSerial = formattedSerial.Insert(6, "-");
            return formattedSerial;
        }

        private string GetDeviceImage()
        {
            // Unknown types and None give an empty image name. A D-Line combi picks its image by
            // the Torredex flag.
            string image = DeviceConnection.OnboardingType switch
            {
                OnboardingDeviceType.None => String.Empty,
                OnboardingDeviceType.XLineFingerprint => "xLineFingerprint",
                OnboardingDeviceType.XLineController => "xLineController",
                OnboardingDeviceType.DLineCombi => DeviceConnection.IsTorredex ? "torredexCombi" : "dLineCombi",
                OnboardingDeviceType.DLineController => "dLineController",
                OnboardingDeviceType.SLineCombi => "sLineCombi",
                OnboardingDeviceType.SLineFs => "sLineFs",
                OnboardingDeviceType.XLineCombi => "xLineCombi",
                _ => String.Empty,
            };
            return image;
        }
    }
}
