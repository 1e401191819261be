/*
 * Wraps a fetched DeviceInformationDTO in a bindable object; the DTO is set once at construction
 * and exposed read-only.
 */
using Prism.Mvvm;
using callerio.biOnyx.Shared.Models.DTO.Device;

namespace callerio.biOnyx.Mobile.Views.Device.Information
{
    public class DeviceInformationViewModel
        : BindableBase
    {
        public DeviceInformationViewModel(DeviceInformationDTO deviceInformationDTO)
        {
            DeviceInformationDTO = deviceInformationDTO;
        }

        public DeviceInformationDTO DeviceInformationDTO { get; }
    }
}
