/*
 * Adds convenience calls over IStateSynchronizer. They turn a missing access token into an
 * InvalidOperationException and resolve the current user against the cached local-mode system.
 */
using callerio.biOnyx.Mobile.Core.LocalMode.DataModel;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.LocalMode
{
    public static class StateSynchronizerExtensionMethods
    {
        public static Token GetAccessToken(this IStateSynchronizer stateSynchronizer)
        {
            // A null token becomes "Not logged in."; a non-null token is returned unchanged.
            return stateSynchronizer.AccessToken ?? throw new InvalidOperationException("Not logged in.");
        }

        public static async Task<(User User, LocalModeSystem System)> GetCurrentUserAsync(this IStateSynchronizer stateSynchronizer, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The cache is loaded before the token is checked. Cancellation is tested once up
            // front and afterwards only inside the load.
            LocalModeSystem localModeSystem = await stateSynchronizer.LoadFromCacheAsync(cancellationToken).ConfigureAwait(false);
            Token accessToken = stateSynchronizer.GetAccessToken();

            // The user is resolved against the same system instance that is returned with it.
            return (stateSynchronizer.GetUser(localModeSystem, accessToken), localModeSystem);
        }
    }
}
