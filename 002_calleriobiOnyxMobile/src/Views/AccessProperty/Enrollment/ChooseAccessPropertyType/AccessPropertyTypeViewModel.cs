using callerio.biOnyx.Mobile.Common.ViewModels;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;

namespace callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.ChooseAccessPropertyType
{
    /// <summary>
    /// One kind of access property the user can choose to enrol.
    /// </summary>
    public class AccessPropertyTypeViewModel : SelectableViewModel
    {
        public AccessPropertyTypeEnum AccessPropertyType { get; }

        public AccessPropertyTypeViewModel(AccessPropertyTypeEnum accessPropertyType)
        {
            this.AccessPropertyType = accessPropertyType;
        }
    }
}
