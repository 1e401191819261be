using System;
using System.Collections.Generic;
using callerio.biOnyx.Shared.Models.DTO.User;

namespace callerio.biOnyx.Shared.Models.DTO.AccessProperty
{
    /// <summary>
    /// An access property with the user it belongs to.
    /// </summary>
    [TypewriterEnabled]
    public class AccessPropertyDetailsDTO
    {
        public Guid AccessPropertyId { get; set; }
        public AccessPropertyTypeEnum Type { get; set; }
        public Guid UserId { get; set; }
        public string UserName { get; set; }
        public FingerIdentifier? FingerIdentifier { get; set; }
    }

    /// <summary>
    /// A user with the fingers enrolled.
    /// </summary>
    [TypewriterEnabled]
    public class FingerUserDTO
    {
        public UserOverviewDTO User { get; set; }
        public IList<FingerDTO> Fingers { get; set; } = new List<FingerDTO>();
    }
}
