/*
 * Declares the asynchronous operations the mobile core uses for functions of the current system:
 * listing, creating, updating, executing and checking names, plus looking up functions by device,
 * relay or access point. Several reads are paired with invalidation methods, so code that changes
 * functions can clear the matching cached data before the next read.
 */
using callerio.biOnyx.Mobile.Core.DataAccess;
using callerio.biOnyx.Shared.Models.DTO.Function;
using callerio.biOnyx.Shared.Models.DTO.Invitation;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Services.Function
{
    public interface IFunctionServiceClient
    {
        /// <summary>
        /// refresh defaults to false, so a caller that needs a reload must pass true explicitly.
        /// </summary>
        Task<IEnumerable<FunctionOverviewDTO>> GetFunctionOverviewForCurrentSystemAsync(bool refresh = false);
        Task<IEnumerable<FunctionOverviewAccessPointDTO>> GetFunctionsWithAccessPointsForCurrentSystemAsync();
        Task<IEnumerable<FunctionOverviewDTO>> CreateFunctionsAsync(IEnumerable<FunctionCreationDTO> functions);
        Task<bool> ExecuteFunctionAsync(FunctionDetailsShortDTO functionDetails);
        /// <summary>
        /// Both functionId and the result are nullable ints, so callers must handle a null result
        /// separately from any numeric value.
        /// </summary>
        Task<int?> ExecuteFunctionWebhookAsync(string deviceId, int? functionId, string functionName, FunctionWebhookDefinitionDTO functionWebhookDefinition);
        Task<IEnumerable<FunctionOverviewDTO>> GetFunctionsForDeviceAsync(string deviceId);
        Task UpdateFunctionAsync(FunctionOverviewAccessPointDTO function, string deviceId = null);
        void InvalidateCache();
        /// <summary>
        /// Takes specific function ids, unlike InvalidateCache, which takes no argument.
        /// </summary>
        void InvalidateFunctionDetailsCache(IEnumerable<int> functionIds);
        Task RemoveFunctionsForAccessPointsAsync(string deviceId, IEnumerable<int> accessPointIds);
        Task AssignFunctionsOfControllerToAccessPointsAsync(string deviceId, IEnumerable<int> accessPointIds);
        Task<FunctionDetailsShortDTO> GetFunctionDetailsAsync(int functionId);
        /// <summary>
        /// Takes the IDataAccess instance as an explicit argument and identifies the function by
        /// device id and relay number rather than by function id.
        /// </summary>
        Task<FunctionDetailsShortDTO> GetFunctionDetailsForRelayAsync(IDataAccess dataAccessGoodNature, string deviceId, int relayNumber);
        Task<FunctionNameExistsResponseDTO> FunctionNameExistsAsync(string functionName, FunctionTypeEnum functionType);
        Task<IEnumerable<string>> GetFunctionNamesForSystemAsync();
        /// <summary>
        /// Returns a nullable bool, so there are three outcomes: true, false and null, which
        /// callers must not collapse into false.
        /// </summary>
        Task<bool?> IsDeviceCurrentlyAllowedToTriggerFunctionAsync(string deviceId);
        Task<IReadOnlyList<ThirdPartyClientDTO>> GetThirdPartyClientsAsync();
        Task DetectAndPrepareNewRelayFunctionsAsync(string deviceId, int duration);
    }
}
