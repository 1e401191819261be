/*
 * Declares the asynchronous contract for access points of the current system: listing and looking
 * them up, creating them with or without configuration, changing or deleting them, and linking
 * them to devices and functions. Access points are addressed by an int id, while the name checks
 * take a string.
 */
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.Function;
using callerio.biOnyx.Shared.Models.DTO.Log;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Services.AccessPoint
{
    public interface IAccessPointServiceClient
    {
        Task<IEnumerable<AccessPointOverviewDTO>> GetAccessPointOverviewForCurrentSystemAsync();
        Task<AccessPointOverviewDTO> CreateAccessPointForLocationAsync(AccessPointCreationDTO accessPointCreationData);
        Task<AccessPointOverviewDTO> CreateAndConfigureAccessPointAsync(AccessPointCreationAndConfigurationDTO accessPointCreationData);
        /// <summary>
        /// Name checks come in two forms: this one answers with a plain bool, while
        /// ValidateAccessPointAssignmentAsync returns an enum result for the same kind of string
        /// input.
        /// </summary>
        Task<bool> AccessPointExistsAsync(string name);
        Task<AccessPointDetailDTO> GetAccessPointDetailAsync(int accessPointId);
        Task<IEnumerable<LogOverviewDTO>> GetLogsForAccessPointAsync(int accessPointId);
        Task UpdateAccessPointAsync(int accessPointId, UpdateAccessPointDTO updateDTO);
        Task DeleteAccessPointAsync(int accessPointId);
        Task<AccessPointValidationResultEnum> ValidateAccessPointAssignmentAsync(string name);
        Task<AccessPointDeviceDetailsDTO> GetDevicesForAccessPointAsync(int accessPointId);
        Task AssignDevicesToAccessPointAsync(int accessPointId, AccessPointUpdateDevicesDTO accessPointUpdateDevicesDTO);
        Task<IEnumerable<DeviceOverviewDTO>> GetDeviceOverviewForAccessPointAssignmentAsync(DeviceCategoryEnum deviceType);
        Task<IEnumerable<AccessPointOverviewDTO>> GetAccessPointsForFunctionAsync(int functionId);
        Task<IEnumerable<FunctionOverviewDTO>> GetFunctionsForAccessPointAsync(int accessPointId);
        /// <summary>
        /// This is the only synchronous member here, and it returns nothing.
        /// </summary>
        void InvalidateOverviewCache();
    }
}
