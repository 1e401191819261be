using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;

namespace callerio.biOnyx.Mobile.Views.AccessPoint.Add.Wizard
{
    /// <summary>
    /// Steps of adding an access point: name and type, devices, creation; each call returns where
    /// to navigate next.
    /// </summary>
    public interface IAddAccessPointWizard
    {
        AddAccessPointData AccessPointData { get; }

        WizardNavigationResult StartAddAccessPoint();

        WizardNavigationResult FinishAddAccessPoint(int accessPointId);

        WizardNavigationResult CancelAddAccessPoint(bool retry);

        void SetupAccessPointData(string name, AccessPointTypeEnum type);

        WizardNavigationResult BeforeAssignAccessPointType(AccessPointTypeEnum type);

        WizardNavigationResult CreatedAccessPoint(bool success);
    }
}
