/*
 * Answers assignment queries in local mode by flattening the cached model into one DTO per access
 * property, access point and function. The model's single access point is used for every entry. A
 * null cache or a null filter gives an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.LocalMode;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Shared.Models.DTO.AccessPropertyAssignments;

namespace callerio.biOnyx.Mobile.Core.Services.AccessProperty.Assignment
{
    public class AccessPropertyAssignmentServiceClientLocalMode : IAccessPropertyAssignmentServiceClient
    {
        private readonly IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider;
        /// <summary>
        /// Resolved through the provider on every access.
        /// </summary>
        private IStateSynchronizer StateSynchronizer => stateSynchronizerProvider.ServiceClient;

        public AccessPropertyAssignmentServiceClientLocalMode(IServiceClientProvider<IStateSynchronizer> stateSynchronizer)
        {
            stateSynchronizerProvider = stateSynchronizer ?? throw new ArgumentNullException(nameof(stateSynchronizer));
        }

        public async Task<IEnumerable<AccessPropertyAssignmentDto>> GetAccessPropertyAssignmentsAsync(AccessPropertyAssignmentFilterDto accessPropertyAssignmentFilterDto)
        {
            var localModelSystemCache = await StateSynchronizer.LoadFromCacheAsync().ConfigureAwait(true);
            var localModeModel = localModelSystemCache;
            var assignments = new List<AccessPropertyAssignmentDto>();

            if (localModeModel != null && accessPropertyAssignmentFilterDto != null)
            {
                // A property listed in AccessPropertyIds contributes all of its functions. Any
                // other property contributes only those functions that are also in FunctionIds, so
                // the two filters combine as a union. Example: AccessPropertyIds {A} and
                // FunctionIds {5} yield every function of A, plus (B, 5) for a property B holding
                // {5, 6}. With both lists null or empty, the result is empty.
                foreach (var accessProperty in localModeModel.AccessProperties)
                {
                    if (accessPropertyAssignmentFilterDto.AccessPropertyIds != null && accessPropertyAssignmentFilterDto.AccessPropertyIds.Any() && accessPropertyAssignmentFilterDto.AccessPropertyIds.Contains(accessProperty.Id))
                    {
                        foreach (var functionId in accessProperty.AssignedFunctions)
                        {
                            assignments.Add(new AccessPropertyAssignmentDto(accessProperty.Id, localModeModel.AccessPoint.Id, functionId));
                        }
                        continue;
                    }
                    else if (accessPropertyAssignmentFilterDto.FunctionIds != null && accessPropertyAssignmentFilterDto.FunctionIds.Any())
                    {
                        // FunctionIds.Contains is passed as a method group, so membership is
                        // tested once for each assigned function id.
                        assignments.AddRange(accessProperty.AssignedFunctions.Where(accessPropertyAssignmentFilterDto.FunctionIds.Contains).Select(functionId =>
                        {
                            return new AccessPropertyAssignmentDto(accessProperty.Id, localModeModel.AccessPoint.Id, functionId);
                        }));
                    }
                }
            }

            return assignments;
        }
    }
}
