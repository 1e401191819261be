using System.Collections.Generic;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.Relay;

namespace callerio.biOnyx.Shared.Models.DTO.Function
{
    /// <summary>
    /// A function (a relay of a controller, or a webhook) as the overview lists it.
    /// </summary>
    [TypewriterEnabled]
    public class FunctionOverviewDTO
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public FunctionTypeEnum Type { get; set; }
        public string DeviceId { get; set; }
        public int RelayId { get; set; }
        public RelayOperationEnum Operation { get; set; }

        /// <summary>
        /// How long the relay stays switched, in seconds.
        /// </summary>
        public int Duration { get; set; }
        public DeviceOnlineStatus OnlineStatus { get; set; }

        /// <summary>
        /// Whether the function may be used now under its time schedule; null when it has none.
        /// </summary>
        public bool? IsInTimeWindow { get; set; }
    }

    /// <summary>
    /// A function with the access points it is assigned to.
    /// </summary>
    [TypewriterEnabled]
    public class FunctionOverviewAccessPointDTO : FunctionOverviewDTO
    {
        public FunctionOverviewAccessPointDTO()
        {
        }

        /// <summary>
        /// The function with the access points it is assigned to.
        /// </summary>
        public FunctionOverviewAccessPointDTO(FunctionOverviewDTO function, ICollection<AccessPointOverviewDTO> accessPoints)
        {
            if (function != null)
            {
                Id = function.Id;
                Name = function.Name;
                Type = function.Type;
                DeviceId = function.DeviceId;
                RelayId = function.RelayId;
                Operation = function.Operation;
                Duration = function.Duration;
                OnlineStatus = function.OnlineStatus;
                IsInTimeWindow = function.IsInTimeWindow;
            }

            AccessPoints = accessPoints ?? new List<AccessPointOverviewDTO>();
        }

        public ICollection<AccessPointOverviewDTO> AccessPoints { get; set; } = new List<AccessPointOverviewDTO>();
    }

    /// <summary>
    /// Creates a function on a relay of a device and assigns it to access points.
    /// </summary>
    [TypewriterEnabled]
    public class FunctionCreationDTO
    {
        public string DeviceId { get; set; }
        public string Name { get; set; }
        public FunctionTypeEnum FunctionType { get; set; }
        public int RelayId { get; set; }
        public RelayOperationEnum RelayOperation { get; set; }
        public int RelayDuration { get; set; }
        public IList<int> AccessPointIds { get; set; } = new List<int>();
    }
}
