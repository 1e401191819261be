/*
 * Asynchronous device update checks; the firmware version check takes a major version, with minor
 * and patch defaulting to 0.
 */
using System.Threading.Tasks;
namespace callerio.biOnyx.Mobile.FormsServices.DeviceUpdate
{
    public interface IDeviceUpdateService
    {
        Task<bool> IsDeviceUpdateRequiredAsync();
        Task<bool> HandleDeviceUpdatingOrRequiredAsync();
        Task HasRecentUpdateJustFinishedAsync();
        Task<bool> HandleRequiredFirmwareVersionAsync(int major, int minor = 0, int patch = 0);
    }
}
