/*
 * Handles a 403 for DataAccess by calling Clear on the injected CachingService; DataAccess calls
 * it just before it throws ForbiddenException.
 */
using callerio.biOnyx.Mobile.Core.Caching;
using System;

namespace callerio.biOnyx.Mobile.Core.DataAccess
{
    public class DataAccessPostErrorActionService : IDataAccessPostErrorActionService
    {
        private readonly CachingService cachingService;

        public DataAccessPostErrorActionService(
            CachingService cachingService)
        {
            this.cachingService = cachingService ?? throw new ArgumentNullException(nameof(cachingService));
        }

        public void HandleForbidden()
        {
            cachingService.Clear();
        }
    }
}
