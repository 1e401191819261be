/*
 * Mutable state built up over the add-access-point wizard. ToDTO turns it into the creation
 * request, taking device ids from the selected devices and sending an empty function list.
 */
using System.Collections.Generic;
using System.Linq;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using callerio.biOnyx.Shared.Models.DTO.Device;

namespace callerio.biOnyx.Mobile.Views.AccessPoint.Add.Wizard
{
    public class AddAccessPointData
    {
        public string Name { get; set; }

        public AccessPointTypeEnum Type { get; set; } = AccessPointTypeEnum.Home;

        public int Id { get; set; }

        public IEnumerable<DeviceOverviewShortDTO> SelectedIdentificationDevices { get; set; }

        /// <summary>
        /// SelectedIdentificationDevices must be set first, or Select throws on null.
        /// SetupAccessPointData sets it to an empty list.
        /// </summary>
        public AccessPointCreationAndConfigurationDTO ToDTO()
        {
            return new AccessPointCreationAndConfigurationDTO
            {
                Name = this.Name,
                AccessPointType = this.Type,
                IdentificationDeviceIds = this.SelectedIdentificationDevices.Select(device => device.DeviceId).ToList(),
                FunctionIds = new List<int>()
            };
        }
    }
}
