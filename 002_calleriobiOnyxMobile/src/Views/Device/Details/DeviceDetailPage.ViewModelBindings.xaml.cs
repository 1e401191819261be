/*
 * Builds the Xamarin.Forms bindings for the device detail page. Each one names only a property
 * path and sets no source, so it resolves against the binding context of whatever element it is
 * later attached to.
 */
#region

using callerio.biOnyx.Mobile.Common.Pages;
using callerio.biOnyx.Shared.Models.DTO.Device;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

#endregion

namespace callerio.biOnyx.Mobile.Views.Device.Details
{
    public partial class DeviceDetailPage : DetailPage
    {
        #region Private Methods

        /// <summary>
        /// The method is static and takes no arguments, so each call allocates a fresh array of new
        /// Binding objects and shares nothing between calls.
        /// </summary>
        private static BindingBase[] CreateViewModelBindings()
        {
            #region Binding

            // Some paths repeat: SystemStatus appears three times, and IsOnline, IsUpdating and
            // IsBionyxMode twice each. Every entry is a separate Binding, so removing a repeat
            // shifts the index of each later entry. Dotted paths such as
            // CurrentDeviceDetails.OnlineStatus.Status follow nested properties one step at a
            // time.
            return new BindingBase[]
            {
                new Binding("CurrentDeviceDetails.Name"),
                new Binding("BackCommand"),
                new Binding("EditDeviceCommand"),
                new Binding("DeviceImage"),
                new Binding("IsTorredex"),
                new Binding("CurrentDeviceDetails.Name"),
                new Binding("CurrentDeviceDetails.SystemStatus"),
                new Binding("CurrentDeviceDetails.SystemStatus"),
                new Binding("IsLocalMode"),
                new Binding("CurrentDeviceDetails.OnlineStatus.Status"),
                new Binding("CurrentDeviceDetails.SystemStatus"),
                new Binding("CurrentUiSynchronizationState"),
                new Binding("IsOnline"),
                new Binding("ConnectionOverviewDTO"),
                new Binding("SynchronizeDeviceContainerIsBusy"),
                new Binding("SynchronizeDeviceCommand"),
                new Binding("GroupedItems.GroupedItems"),
                new Binding("GroupedItems.Spacing"),
                new Binding("IsUpdateRequired"),
                new Binding("IsOnlineText"),
                new Binding("UpdateDeviceCommand"),
                new Binding("IsOnline"),
                new Binding("EditDeviceCommand"),
                new Binding("ReplaceDeviceCommand"),
                new Binding("IsUpdating"),
                new Binding("IsBionyxMode"),
                new Binding("ResetAndDeleteCommand"),
                new Binding("IsUpdating"),
                new Binding("EmergencyUpdateCommand"),
                new Binding("IsEmergencyUpdateVisible"),
                new Binding("CurrentDeviceDetails.OnlineStatus.Status"),
                new Binding("DeviceSynchronizationStatusText"),
                new Binding("IsBionyxMode")
            };

            #endregion
        }

        #endregion
    }
}
