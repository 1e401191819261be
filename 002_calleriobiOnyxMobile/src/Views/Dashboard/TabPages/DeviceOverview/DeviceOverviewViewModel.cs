/*
 * Wraps a device overview record for display on the dashboard, exposing flags and an image key
 * derived from it. The constructor rejects a null record and captures the online status, the Alexa
 * permission, the Torredex flag and the image key once. The Alexa, fingerprint and controller
 * flags are recomputed from the current record on every read.
 */
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.DTO.Device;
using System;
using System.Windows.Input;

namespace callerio.biOnyx.Mobile.Views.Dashboard.TabPages.DeviceOverview
{
    public class DeviceOverviewViewModel : Prism.Mvvm.BindableBase
    {
        /// <summary>
        /// The constructor writes this field directly, so no change notification fires during
        /// construction.
        /// </summary>
        private DeviceOverviewDTO deviceOverview;

        public bool IsDummy { get; set; }

        /// <summary>
        /// SetProperty notifies only for DeviceOverview; IsOnline and DeviceImage keep their
        /// constructor values when a new record is assigned.
        /// </summary>
        public DeviceOverviewDTO DeviceOverview { get => deviceOverview; set => SetProperty(ref deviceOverview, value); }

        public ICommand EditDeviceCommand { get; }

        public bool IsOnline { get; set; }

        public string DetailsIcon
        {
            get
            {
                return GetDetailsIcon();
            }
        }

        public bool IsUserAllowedToModifyAlexaIntegration { get; }
         
        /// <summary>
        /// Without the permission this is false whatever the record says.
        /// </summary>
        public bool IsAlexaActionRequiredVisible { get => IsUserAllowedToModifyAlexaIntegration && DeviceOverview.AlexaActionRequiredType != AlexaActionRequiredTypeEnum.None; }

        public bool IsFingerPrint { get => DeviceTypeHelper.IsFingerprint(DeviceOverview.DeviceType); }

        public bool IsController { get => DeviceTypeHelper.IsController(DeviceOverview.DeviceType); }

        public bool IsTorredex { get; }

        public string DeviceImage { get; }

        public DeviceOverviewViewModel(DeviceOverviewDTO deviceOverview, ICommand editDeviceCommand = null, bool isUserAllowedToModifyAlexaIntegration = false, bool isTorredex = false)
        {
            // Rejecting null here lets the derived properties and GetDeviceImage read
            // DeviceOverview without checks.
            this.deviceOverview = deviceOverview ?? throw new ArgumentNullException(nameof(deviceOverview));
            IsDummy = false;
            this.EditDeviceCommand = editDeviceCommand;
            // Any status other than Online, including unknown ones, gives false.
            IsOnline = deviceOverview.OnlineStatus == DeviceOnlineStatus.Online;
            IsUserAllowedToModifyAlexaIntegration = isUserAllowedToModifyAlexaIntegration;
            IsTorredex = isTorredex;
            // Must run after IsTorredex is assigned, because the DLineFs image depends on it;
            // DeviceImage is computed once here and never refreshed when DeviceOverview changes.
            DeviceImage = GetDeviceImage();
        }

        private string GetDetailsIcon()
        {
            return "arrow_right";
        }

        private string GetDeviceImage()
        {
            // DLineFs with IsTorredex true gives "torredexFingerprint". Unknown gives an empty
            // string, and both DLine controller types share one key. Unlisted types throw, which
            // fails the constructor.
            var imageKey = DeviceOverview.DeviceType switch
            {
                Shared.Device.DeviceTypeEnum.Unknown => String.Empty,
                Shared.Device.DeviceTypeEnum.XLineFs => "xLineFingerprint",
                Shared.Device.DeviceTypeEnum.XLineBp => "xLineController",
                Shared.Device.DeviceTypeEnum.DLineBp => "dLineController",
                Shared.Device.DeviceTypeEnum.DLine2StateBp => "dLineController",
                Shared.Device.DeviceTypeEnum.DLineFs => IsTorredex ? "torredexFingerprint" : "dLineFingerprint",
                Shared.Device.DeviceTypeEnum.SLineFs => "sLineFs",
                _ => throw new ArgumentOutOfRangeException($"The given DeviceType {DeviceOverview.DeviceType} is not supported")
            };

            return imageKey;
        }
    }
}
