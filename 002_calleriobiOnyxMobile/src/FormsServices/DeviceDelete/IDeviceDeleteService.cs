/*
 * Asynchronous device deletion: two methods return a DeleteDeviceResult, the forced variant
 * returns only a Task, and the combination secondary identifier is optional, defaulting to null.
 */
using System.Threading.Tasks;
using callerio.biOnyx.Shared.Models.DTO.Device;

namespace callerio.biOnyx.Mobile.FormsServices.DeviceDelete
{
    public interface IDeviceDeleteService
    {
        Task<DeleteDeviceResult> DeleteDeviceAsync(DeviceInformationDTO deviceInfo, bool hasSystemKey, string deviceId, string combinationDeviceSecondaryId = null);

        Task<DeleteDeviceResult> DeleteSingleDeviceAsync(string deviceId);
        Task ForceDeleteDeviceAsync(string deviceId, string combinationDeviceSecondaryId = null);
    }
}
