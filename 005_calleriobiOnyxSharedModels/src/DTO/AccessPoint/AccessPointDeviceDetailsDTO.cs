using System.Collections.Generic;
using callerio.biOnyx.Shared.Models.DTO.Device;

namespace callerio.biOnyx.Shared.Models.DTO.AccessPoint
{
    /// <summary>
    /// The devices of an access point: those that identify persons and those that switch actors.
    /// </summary>
    [TypewriterEnabled]
    public class AccessPointDeviceDetailsDTO
    {
        public int AccessPointId { get; set; }
        public IList<DeviceAccessPointOverviewDTO> IdentificationDevices { get; set; } = new List<DeviceAccessPointOverviewDTO>();
        public IList<DeviceAccessPointOverviewDTO> ActorDevices { get; set; } = new List<DeviceAccessPointOverviewDTO>();
    }
}
