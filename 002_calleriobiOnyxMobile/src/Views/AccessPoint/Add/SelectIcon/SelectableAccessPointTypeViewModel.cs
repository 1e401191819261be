/*
 * Holds one access point type as a bindable value for a selection list. Setting it through the
 * property, as the constructor also does, raises Prism's property-changed notification.
 */
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using Prism.Mvvm;

namespace callerio.biOnyx.Mobile.Views.AccessPoint.Add.SelectIcon
{
    public class SelectableAccessPointTypeViewModel : BindableBase
    {
        private AccessPointTypeEnum accessPointType;
        public AccessPointTypeEnum AccessPointType
        {
            get => accessPointType;
            set => SetProperty(ref accessPointType, value);
        }

        public SelectableAccessPointTypeViewModel(AccessPointTypeEnum accessPointType)
        {
            this.AccessPointType = accessPointType;
        }
    }
}
