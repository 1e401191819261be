/*
 * Implements IStateSynchronizer for bionyx mode by refusing every operation: the AccessToken
 * getter and every method throw InvalidOperationException with the same message. None of them
 * reads its arguments or any state. Code that may run in this mode must not reach the synchronizer
 * at all, whether for loading, saving, caching, tokens, users or access-property selection.
 * Otherwise the call fails at once.
 */
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetStoredAccessProperties;
using callerio.biOnyx.Mobile.Core.LocalMode.DataModel;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.LocalMode
{
    public sealed class StateSynchronizerBionyxMode : IStateSynchronizer
    {
        /// <summary>
        /// Every read throws, so StateSynchronizerExtensionMethods.GetAccessToken surfaces this
        /// message rather than its own "Not logged in." error, because the null check after the
        /// getter is never reached.
        /// </summary>
        public Token AccessToken => throw new InvalidOperationException("StateSynchronizer can not be used in bionyx mode.");

        /// <summary>
        /// These Task-returning methods are not async, so the exception is thrown synchronously at
        /// the call, before any Task exists. A try block has to wrap the call expression itself,
        /// not just a later await of a stored task.
        /// </summary>
        public Task InitializeAsync(string username, string additionalInfo, CancellationToken cancellationToken)
        {
            throw new InvalidOperationException("StateSynchronizer can not be used in bionyx mode.");
        }

        /// <summary>
        /// Neither reload nor saveData is consulted; every combination, including the default
        /// saveData of true, throws the same way.
        /// </summary>
        public Task<LocalModeSystem> LoadAsync(bool reload, CancellationToken cancellationToken, bool saveData = true)
        {
            throw new InvalidOperationException("StateSynchronizer can not be used in bionyx mode.");
        }

        public Task<LocalModeSystem> LoadFromCacheAsync(CancellationToken cancellationToken)
        {
            throw new InvalidOperationException("StateSynchronizer can not be used in bionyx mode.");
        }

        public Task ResetAsync(CancellationToken cancellationToken)
        {
            throw new InvalidOperationException("StateSynchronizer can not be used in bionyx mode.");
        }

        public Task SaveAsync(LocalModeSystem localModeSystem, CancellationToken cancellationToken)
        {
            throw new InvalidOperationException("StateSynchronizer can not be used in bionyx mode.");
        }

        /// <summary>
        /// ClearCache is synchronous and throws too, so a cleanup or logout path that calls it in
        /// this mode fails instead of doing nothing.
        /// </summary>
        public void ClearCache()
        {
            throw new InvalidOperationException("StateSynchronizer can not be used in bionyx mode.");
        }

        public Task<Token> LoadAccessTokenAsync(CancellationToken cancellationToken)
        {
            throw new InvalidOperationException("StateSynchronizer can not be used in bionyx mode.");
        }

        /// <summary>
        /// Even with the default null serialNumber this throws instead of returning false, so
        /// callers cannot use the bool result to detect that no token was removed.
        /// </summary>
        public bool RemoveAccessToken(string serialNumber = null)
        {
            throw new InvalidOperationException("StateSynchronizer can not be used in bionyx mode.");
        }

        public Task SetAccessTokenAsync(Token newAccessToken, CancellationToken cancellationToken)
        {
            throw new InvalidOperationException("StateSynchronizer can not be used in bionyx mode.");
        }

        public Task<User> GetUserAsync(Token token, CancellationToken cancellationToken)
        {
            throw new InvalidOperationException("StateSynchronizer can not be used in bionyx mode.");
        }

        /// <summary>
        /// GetCurrentUserAsync calls this overload, but in this mode it never gets here because
        /// LoadFromCacheAsync throws first.
        /// </summary>
        public User GetUser(LocalModeSystem localModeSystem, Token token)
        {
            throw new InvalidOperationException("StateSynchronizer can not be used in bionyx mode.");
        }

        public Task InitializeExistingSystemAsync(Guid systemId, CancellationToken cancellationToken)
        {
            throw new InvalidOperationException("StateSynchronizer can not be used in bionyx mode.");
        }

        public Task SynchronizeAsync(LocalModeSystem localModeSystem, CancellationToken cancellationToken)
        {
            throw new InvalidOperationException("StateSynchronizer can not be used in bionyx mode.");
        }

        /// <summary>
        /// The response and system are not inspected, so even null arguments produce this exception
        /// rather than an ArgumentNullException.
        /// </summary>
        public IEnumerable<AccessProperty> SelectAccessPropertiesForDatamodel(GetStoredAccessPropertiesResponseDto accessPropertiesResponseDto, LocalModeSystem localModeSystem)
        {
            throw new InvalidOperationException("StateSynchronizer can not be used in bionyx mode.");
        }

        public IEnumerable<Guid> SelectAccessPropertyIdsForDevice(GetStoredAccessPropertiesResponseDto accessPropertiesResponseDto, LocalModeSystem localModeSystem)
        {
            throw new InvalidOperationException("StateSynchronizer can not be used in bionyx mode.");
        }

        public bool IsDataModelOutDated(LocalModeSystem localModeSystem)
        {
            throw new InvalidOperationException("StateSynchronizer can not be used in bionyx mode.");
        }

        public Task RepairDataModelFromCacheAsync(CancellationToken cancellationToken)
        {
            throw new InvalidOperationException("StateSynchronizer can not be used in bionyx mode.");
        }

        /// <summary>
        /// This serial-number overload fails exactly like the parameterless-serial
        /// LoadAccessTokenAsync above.
        /// </summary>
        public Task<Token> LoadAccessTokenAsync(string serialNumber, CancellationToken cancellationToken)
        {
            throw new InvalidOperationException("StateSynchronizer can not be used in bionyx mode.");
        }
    }
}
