/*
 * Loads, caches, saves and synchronizes the local-mode system data model, and keeps the access
 * tokens used with it, one per device serial number. A system is started either fresh, from a
 * username, or from an existing system id. The interface also maps a device's stored access
 * properties onto the model, and it checks or repairs a model that is out of date.
 */
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetStoredAccessProperties;
using callerio.biOnyx.Mobile.Core.LocalMode.DataModel;
using callerio.biOnyx.Shared.Models.DTO.User;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.LocalMode
{
    public interface IStateSynchronizer
    {
        Token AccessToken { get; }
        Task InitializeAsync(string username, string additionalInfo, CancellationToken cancellationToken);
        Task InitializeExistingSystemAsync(System.Guid systemId, CancellationToken cancellationToken = default);

        /// <summary>
        /// reload defaults to false and saveData to true, so a call without arguments neither
        /// forces a reload nor skips the save.
        /// </summary>
        Task<LocalModeSystem> LoadAsync(bool reload = false, CancellationToken cancellationToken = default, bool saveData = true);
        Task<LocalModeSystem> LoadFromCacheAsync(CancellationToken cancellationToken = default);
        Task SaveAsync(LocalModeSystem localModeSystem, CancellationToken cancellationToken = default);
        Task SynchronizeAsync(LocalModeSystem localModeSystem, CancellationToken cancellationToken = default);
        void ClearCache();

        Task<Token> LoadAccessTokenAsync(CancellationToken cancellationToken = default);
        /// <summary>
        /// Per-device overload that takes a serial number, just as RemoveAccessToken works per
        /// serial.
        /// </summary>
        Task<Token> LoadAccessTokenAsync(string serialNumber, CancellationToken cancellationToken = default);

        /// <param name="serialNumber">Removes the access token with the given serial number. Removes all tokens if serialNumber is not set.</param>
        /// <returns>True if any device was removed</returns>
        bool RemoveAccessToken(string serialNumber = null);
        Task SetAccessTokenAsync(Token newAccessToken, CancellationToken cancellationToken);

        User GetUser(LocalModeSystem localModeSystem, Token token);

        IEnumerable<AccessProperty> SelectAccessPropertiesForDatamodel(GetStoredAccessPropertiesResponseDto accessPropertiesResponseDto, LocalModeSystem localModeSystem);
        IEnumerable<System.Guid> SelectAccessPropertyIdsForDevice(GetStoredAccessPropertiesResponseDto accessPropertiesResponseDto, LocalModeSystem localModeSystem);
        bool IsDataModelOutDated(LocalModeSystem localModeSystem);
        Task RepairDataModelFromCacheAsync(CancellationToken cancellationToken = default);
    }
}
