/*
 * Immutable choice of access property type. The wizard reads it to pick the next page; Finger
 * leads to ChooseFingerPage.
 */
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;

namespace callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.Wizard.Metadata
{
    public class ChooseAccessPropertyTypeResult
    {
        public AccessPropertyTypeEnum SelectedAccessPropertyType { get; }

        public ChooseAccessPropertyTypeResult(AccessPropertyTypeEnum selectedAccessPropertyType)
        {
            this.SelectedAccessPropertyType = selectedAccessPropertyType;
        }
    }
}
