using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.DTO.Device;
using Prism.Mvvm;
using System;

namespace callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.ChooseAccessPoint
{
    /// <summary>
    /// Row model for one fingerprint reader in the selection list. The image is fixed at
    /// construction from the device type and the torredex flag.
    /// </summary>
    public class FingerprintOverviewViewModel : BindableBase
    {
        private DeviceOverviewDTO deviceOverview;
        public DeviceOverviewDTO DeviceOverview
        {
            get => deviceOverview;
            set => SetProperty(ref deviceOverview, value);
        }

        public bool IsTorredex { get; }

        /// <summary>
        /// Computed once in the constructor. Replacing DeviceOverview later does not update it.
        /// </summary>
        public string DeviceImage { get; }


        /// <summary>
        /// Initializes a new instance of the <see cref="FingerprintOverviewViewModel"/> class.
        /// </summary>
        /// <param name="deviceOverview">The device overview.</param>
        /// <param name="isTorredex">if set to <c>true</c> [is torredex].</param>
        public FingerprintOverviewViewModel(DeviceOverviewDTO deviceOverview, bool isTorredex = false)
        {
            this.deviceOverview = deviceOverview ?? throw new ArgumentNullException(nameof(deviceOverview));
            this.IsTorredex = isTorredex;
            DeviceImage = GetDeviceImage();
        }

        private string GetDeviceImage()
        {
            // Combi has no image. Any type outside this list throws, so adding a reader type
            // requires an entry here or construction fails.
            return DeviceOverview.DeviceType switch
            {
                DeviceTypeEnum.Combi => string.Empty,
                DeviceTypeEnum.XLineFingerprint => "xLineFingerprint",
                DeviceTypeEnum.XLineController => "xLineController",
                DeviceTypeEnum.DLineLegacyController => "dLineController",
                DeviceTypeEnum.DLineController => "dLineController",
                DeviceTypeEnum.DLineFingerprint => IsTorredex ? "torredexFingerprint" : "dLineFingerprint",
                DeviceTypeEnum.SLineFS => "sLineFs",
                _ => throw new ArgumentOutOfRangeException($"The given DeviceType {DeviceOverview.DeviceType} is not supported"),
            };
        }
    }
}
