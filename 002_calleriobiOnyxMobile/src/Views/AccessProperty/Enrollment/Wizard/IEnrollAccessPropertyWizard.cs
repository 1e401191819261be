using System.Threading.Tasks;

using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.Wizard.Metadata;

namespace callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.Wizard
{
    /// <summary>
    /// Steps of enrolling a new access property: choose the access point, move to it, choose the
    /// type; each call returns where to navigate next.
    /// </summary>
    public interface IEnrollAccessPropertyWizard
    {
        ChooseAccessPointResult ChooseAccessPointResult { get; }

        EnrollmentData EnrollData { get; }

        Task<WizardNavigationResult> StartEnrollNewAccessPropertyAsync(EnrollmentData data);

        WizardNavigationResult CompleteMoveToAccessPointStep();

        WizardNavigationResult CompleteMoveToAccessPointStep(ChooseAccessPointResult chooseAccessPointResult);

        WizardNavigationResult CompleteChooseAccessPropertyTypeStep(ChooseAccessPropertyTypeResult chooseAccessPropertyTypeResult);
    }
}
