/*
 * Declares asynchronous calls to read and write access property template data. Other calls trigger
 * access property synchronization either for an access point's assigned identification devices or
 * for one device; only the device variant returns a bool.
 */
using callerio.biOnyx.Shared.Models.DTO.AccessPropertySharing;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Services.AccessPropertySharing
{
    public interface IAccessPropertySharingServiceClient
    {
        Task<ApSharingUpdateRequestDto> GetAccessPropertyTemplateDataAsync();

        Task<ApSharingResult> SetAccessPropertyTemplateDataAsync(ApSharingUpdateRequestDto requestDto);

        Task TriggerSynchronizeAccessPropertiesForAccessPointAssignedIdentificationDevicesAsync(int accessPointId);

        Task<bool> TriggerSynchronizeAccessPropertiesForIdentificationDeviceAsync(string deviceId);
    }
}
