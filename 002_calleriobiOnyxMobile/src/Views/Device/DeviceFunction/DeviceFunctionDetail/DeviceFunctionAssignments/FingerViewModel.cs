/*
 * Wraps one finger record and an optional user as a selectable list item, with an IsEnabled flag
 * that defaults to true and raises change notification through SetProperty.
 */
using callerio.biOnyx.Mobile.Common.ViewModels;
using callerio.biOnyx.Shared.Models.DTO;
using callerio.biOnyx.Shared.Models.DTO.User;

namespace callerio.biOnyx.Mobile.Views.Device.DeviceFunction.DeviceFunctionDetail.DeviceFunctionAssignments
{
    public class FingerViewModel : SelectableViewModel
    {
        private bool isEnabled;
        public bool IsEnabled
        {
            get => isEnabled;
            set => SetProperty(ref isEnabled, value);
        }
        public FingerDTO FingerDTO { get; set; }
        public UserOverviewDTO User { get; set ; }

        public FingerViewModel(FingerDTO fingerDTO, UserOverviewDTO user = null, bool isEnabled = true)
        {
            FingerDTO = fingerDTO;
            User = user;
            IsEnabled = isEnabled;
        }
    }
}
