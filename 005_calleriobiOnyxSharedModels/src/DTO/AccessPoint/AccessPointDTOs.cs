using System.Collections.Generic;
using callerio.biOnyx.Shared.Models.DTO.Function;

namespace callerio.biOnyx.Shared.Models.DTO.AccessPoint
{
    /// <summary>
    /// Creates an access point.
    /// </summary>
    [TypewriterEnabled]
    public class AccessPointCreationDTO
    {
        public string Name { get; set; }
        public AccessPointTypeEnum AccessPointType { get; set; }
    }

    /// <summary>
    /// Creates an access point with its identification devices and functions.
    /// </summary>
    [TypewriterEnabled]
    public class AccessPointCreationAndConfigurationDTO : AccessPointCreationDTO
    {
        public List<string> IdentificationDeviceIds { get; set; } = new List<string>();
        public List<int> FunctionIds { get; set; } = new List<int>();
    }

    /// <summary>
    /// An access point with its functions.
    /// </summary>
    [TypewriterEnabled]
    public class AccessPointDetailDTO
    {
        public AccessPointOverviewDTO AccessPoint { get; set; }
        public List<FunctionOverviewDTO> Functions { get; set; } = new List<FunctionOverviewDTO>();
    }

    /// <summary>
    /// Assigns devices to an access point.
    /// </summary>
    [TypewriterEnabled]
    public class AssignAccessPointToDevicesDTO
    {
        public int AccessPointId { get; set; }
        public List<string> DeviceIds { get; set; } = new List<string>();
    }
}
