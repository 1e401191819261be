/*
 * Reads the group overview of the system the app currently has selected, from a server REST
 * endpoint. The system id comes from the app state service at call time, so each call follows a
 * later change of system.
 */
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.DataAccess;
using callerio.biOnyx.Shared.Models.DTO.Group;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Services.Group
{
    public class GroupServiceClientBionyxMode : IGroupServiceClient
    {
        private readonly IDataAccess dataAccess;
        private readonly IAppStateService appStateService;

        private const string RestController = "Group";
        /// <summary>
        /// Both dependencies are required; a null throws ArgumentNullException before any call can
        /// reach the server.
        /// </summary>
        public GroupServiceClientBionyxMode(IDataAccess dataAccess, IAppStateService appStateService)
        {
            this.dataAccess = dataAccess ?? throw new ArgumentNullException(nameof(dataAccess));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
        }

        /// <summary>
        /// The path is built as "System/{current system id}/Group/overview" and passed to the data
        /// access GET. The task is returned without awaiting, so any failure surfaces to the
        /// caller's await.
        /// </summary>
        public Task<IEnumerable<GroupOverviewDTO>> GetGroupOverviewForCurrentSystemAsync()
            => dataAccess.GetAsync<IEnumerable<GroupOverviewDTO>>($"System/{appStateService.GetCurrentSystemId()}/{RestController}/overview");
    }
}
