/*
 * Groups an access point, its device details and its functions for display. The constructor stamps
 * each function with the access point's id.
 */
using System.Collections.ObjectModel;
using System.Linq;

using callerio.biOnyx.Mobile.Controls.Functions;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using Xamarin.Forms.Internals;

namespace callerio.biOnyx.Mobile.Views.AccessProperty.Manage.AssignedFunctions
{
    public class AssignedFunctionsViewModel
    {
        public AccessPointOverviewDTO AccessPoint { get; set; }

        public AccessPointDeviceDetailsDTO DeviceDetail { get; set; }

        public Shared.Models.DTO.Device.DeviceAccessPointOverviewDTO Device
        {
            get
            {
                // Returns the first identification device, or null when the list is empty. It
                // needs DeviceDetail and its IdentificationDevices to be set, or it throws.
                return DeviceDetail.IdentificationDevices.FirstOrDefault();
            }
        }

        public ObservableCollection<FunctionViewModel> Function { get; set; }

        public bool IsSmartphoneAssignment { get; set; }

        public int TotalFunctionAmountForAccessPoint { get; set; }


        public AssignedFunctionsViewModel(AccessPointOverviewDTO accessPoint, AccessPointDeviceDetailsDTO deviceDetail, ObservableCollection<FunctionViewModel> function, int totalFunctionAmountForAccessPoint, bool isSmartphoneAssignment = false)
        {
            AccessPoint = accessPoint;
            DeviceDetail = deviceDetail;
            Function = function;
            TotalFunctionAmountForAccessPoint = totalFunctionAmountForAccessPoint;

            // A null function collection is skipped. A null AccessPoint gives every function a
            // null Payload. Each function's Payload is the access point Id at construction time;
            // it does not follow later changes to AccessPoint.
            Function?.ForEach(x => x.Payload = AccessPoint?.Id);

            IsSmartphoneAssignment = isSmartphoneAssignment;

        }
    }
}
