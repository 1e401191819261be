/*
 * Wraps one device overview DTO as a bindable item for the connected-devices list; the constructor
 * sets the DTO once and nothing replaces it afterwards.
 */
using callerio.biOnyx.Shared.Models.DTO.Device;
using Prism.Mvvm;

namespace callerio.biOnyx.Mobile.Views.Device.Information.ConnectedDevices
{
    public class ConnectedDeviceViewModel : BindableBase
    {
        #region Public Properties

        public DeviceOverviewShortDTO DeviceOverviewShortDTO { get; }

        #endregion

        #region Constructor

        public ConnectedDeviceViewModel(DeviceOverviewShortDTO deviceOverviewShortDTO)
        {
            DeviceOverviewShortDTO = deviceOverviewShortDTO;
        }

        #endregion
    }
}
