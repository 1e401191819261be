/*
 * Holds the access point details picked in the wizard. SelectionSkipped is false unless given, and
 * only this assembly can change it later.
 */
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;


namespace callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.Wizard.Metadata
{
    public class ChooseAccessPointResult
    {

        public AccessPointDeviceDetailsDTO SelectedDeviceDetail { get; set; }

        public bool SelectionSkipped { get; internal set; }

        public ChooseAccessPointResult(AccessPointDeviceDetailsDTO deviceDetail, bool selectionSkipped = false)
        {
            this.SelectedDeviceDetail = deviceDetail;
            this.SelectionSkipped = selectionSkipped;
        }
    }

}
