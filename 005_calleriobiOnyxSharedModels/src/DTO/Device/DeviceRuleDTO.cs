using System;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;
using callerio.biOnyx.Shared.Models.DTO.Relay;

namespace callerio.biOnyx.Shared.Models.DTO.Device
{
    /// <summary>
    /// An access property of a person assigned to a function (a relay operation); the device rules are
    /// built from these.
    /// </summary>
    [TypewriterEnabled]
    public class DeviceRuleDTO
    {
        public Guid AccessPropertyId { get; set; }
        public FingerIdentifier? FingerIdentifier { get; set; }
        public Guid UserId { get; set; }
        public string UserName { get; set; }
        public int FunctionId { get; set; }
        public int RelayNumber { get; set; }
        public RelayOperationEnum RelayOperation { get; set; }
    }
}
