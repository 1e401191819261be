using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Shared.Models.DTO.Device;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Device.Details;
public partial class DeviceDetailPage
{
    private void UpdateDeviceUiForResetDueToInvalidForceIdResult()
    {
        synchronizeDeviceContainer.IsVisible = true;
        deviceUpdateRequiredContainer.IsVisible = true;
    }

    private void UpdateDeviceUiForSynchronizationResult(DeviceSynchronizationResult result)
    {
        // The page closes after any synchronization result; the result itself is not inspected.
        CloseModalPopup();
    }

    private void CloseModalPopup()
    {
        // The back navigation is not awaited, so this method returns before the page is closed.
        OnBackButtonPressed();
    }
}
