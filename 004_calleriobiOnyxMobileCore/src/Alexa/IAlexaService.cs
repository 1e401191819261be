/*
 * Contract for one per-device opening integration. It can toggle the integration's enabled flag
 * and grant, remove or extend a temporary access on the device. It checks whether activation, the
 * skill and the device are supported, and it keeps a device's ApiAccessDTO in session storage,
 * with a fallback value on read.
 */
using System.Threading.Tasks;
using callerio.biOnyx.Shared.Models.IoT.Messages.TemporaryAccess.Remove.Responses;
using callerio.biOnyx.Shared.Models.IoT.Messages.TemporaryAccess.Unlock.Responses;
using callerio.biOnyx.Shared.Models.IoT.Messages.TemporaryAccess.Unlock.Responses.Item;
using callerio.biOnyx.Shared.Models.DTO.Device;

namespace callerio.biOnyx.Mobile.Core.Alexa
{
    public interface IAlexaService
    {
        Task UpdateIsAlexaEnabledAsync(string deviceId, bool enable);
        Task<UnlockTemporaryAccessResponse> EnableOpeningViaAlexaAsync(string deviceId);
        Task<RemoveTemporaryAccessResponse> DisableOpeningViaAlexaAsync(string deviceId, uint accessId);
        Task<ApiAccessDTO> ExtendOpeningViaAlexaAsync(string deviceId, uint apiAccessId);
        Task<bool> IsActivatingAlexaAllowedAsync();
        Task<bool> IsAlexaSkillEnabledAsync();
        Task<bool> IsDeviceSupportingAlexaAsync(DeviceDetailsDTO deviceDetailsDTO);
        void StoreAlexaApiAccessDtoInSessionStorage(string deviceId, ApiAccessDTO apiAccessDTO);
        ApiAccessDTO GetAlexaApiAccessDtoFromSessionStorage(string deviceId, ApiAccessDTO fallbackValue);
    }
}
