using System;
using System.Collections.Generic;

namespace callerio.biOnyx.Shared.Models.DTO.AccessPropertyAssignments
{
    /// <summary>
    /// An access property (finger, card...) assigned to a function at an access point.
    /// </summary>
    public class AccessPropertyAssignmentDto
    {
        public AccessPropertyAssignmentDto()
        {
        }

        public AccessPropertyAssignmentDto(Guid accessPropertyId, int accessPointId, int functionId)
        {
            AccessPropertyId = accessPropertyId;
            AccessPoint = accessPointId;
            FunctionId = functionId;
        }

        public Guid AccessPropertyId { get; set; }
        public int AccessPoint { get; set; }
        public int FunctionId { get; set; }
    }

    /// <summary>
    /// Which assignments to get; a null set does not filter.
    /// </summary>
    public class AccessPropertyAssignmentFilterDto
    {
        public AccessPropertyAssignmentFilterDto()
        {
        }

        public AccessPropertyAssignmentFilterDto(HashSet<Guid> accessPropertyIds = null, HashSet<int> accessPointIds = null, HashSet<int> functionIds = null)
        {
            AccessPropertyIds = accessPropertyIds;
            AccessPointIds = accessPointIds;
            FunctionIds = functionIds;
        }

        public HashSet<Guid> AccessPropertyIds { get; set; }
        public HashSet<int> AccessPointIds { get; set; }
        public HashSet<int> FunctionIds { get; set; }
    }
}
