/*
 * Takes a sequence of device overview DTOs from Prism navigation parameters and wraps each one in
 * a ConnectedDeviceViewModel to build a bindable list. The list's display height is derived from
 * its item count. Initialize has to supply the list before either property holds data.
 */
using System.Collections.Generic;
using System.Linq;
using callerio.biOnyx.Mobile.Common.Errors;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Shared.Models.DTO.Device;
using Microsoft.Extensions.Logging;
using Prism.Common;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Device.Information.ConnectedDevices
{
    public class ConnectedDevicesPageViewModel : PageViewModel, IInitialize
    {
        #region Private Fields

        private IList<ConnectedDeviceViewModel> connectedDevices;

        #endregion

        #region Public Properties

        public double ConnectedDevicesCollectionHeight => CalculateCollectionHeight();

        public IList<ConnectedDeviceViewModel> ConnectedDevices
        {
            get => connectedDevices;
            set
            {
                SetProperty(ref connectedDevices, value);
                // The height has no backing field and is recomputed on each read, so a bound view
                // would keep the old height without this notification.
                RaisePropertyChanged(nameof(ConnectedDevicesCollectionHeight));
            }
        }

        #endregion

        #region Constructor

        public ConnectedDevicesPageViewModel(IBaseServices baseServices, ILogger<ConnectedDevicesPageViewModel> logger) : base(baseServices)
        {
        }

        #endregion

        #region Public Methods

        public void Initialize(INavigationParameters parameters)
        {
            if (parameters.TryGetValue("ConnectedDevices", out IEnumerable<DeviceOverviewShortDTO> connectedDevices))
            {
                // ToList fixes the sequence once, so Count in the height calculation reads a
                // stored list rather than re-running the Select.
                ConnectedDevices = connectedDevices
                    .Select(device => new ConnectedDeviceViewModel(device))
                    .ToList();
            }
            else
            {
                ExceptionHelper.ThrowNewArgumentNullException(nameof(parameters), nameof(ConnectedDevices));
            }
        }
        #endregion

        #region Private Methods

        private double CalculateCollectionHeight()
        {
            // A null or empty list gets a fixed height of 100. Otherwise each device adds 84, so 3
            // devices give 252.
            if (ConnectedDevices == null || !ConnectedDevices.Any())
            {
                return 100;
            }

            return ConnectedDevices.Count * 84;
        }

        #endregion
    }
}
