/*
 * Runs the online enrollment wizard and returns the next page and its parameters at each step.
 * StartEnrollNewAccessPropertyAsync stores the EnrollmentData and opens ChooseAccessPointPage. The
 * overload taking a ChooseAccessPointResult records the chosen access point and opens
 * MoveToAccessPointPage. The parameterless CompleteMoveToAccessPointStep then copies that access
 * point's id into EnrollData and picks the finger or hint page. So both earlier steps must run
 * first, in that order.
 */
using System;
using System.Threading.Tasks;

using callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.Wizard.Metadata;
using callerio.biOnyx.Mobile.Common.Wizard;

using Prism.Navigation;

using callerio.biOnyx.Shared.Models.DTO.AccessProperty;

namespace callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.Wizard
{
    /// <summary>
    /// This wizard controls the enrollment of a new access property. e.g. finger, card or access property
    /// Furthermore this wizard is chooseing the different access property indenifier
    /// </summary>
    public class EnrollAccessPropertyWizard : IEnrollAccessPropertyWizard
    {
        #region Properties

        public ChooseAccessPointResult ChooseAccessPointResult { get; private set; }

        public ChooseAccessPropertyTypeResult ChooseAccessPropertyTraitResult { get; private set; }

        public EnrollmentData EnrollData { get; private set; }


        #endregion Properties



        #region Methods


        public WizardNavigationResult CompleteMoveToAccessPointStep()
        {
            INavigationParameters navigationParameters = null;

            // EnrollData is only set by StartEnrollNewAccessPropertyAsync, so calling this step
            // before the wizard was started fails here.
            if (this.EnrollData == null)
            {
                throw new InvalidOperationException("Unexpected: The member 'EnrollData' is null.");
            }

            // This needs ChooseAccessPointResult from the overload below. The id written here is
            // what IsReadyForEnrollment later checks against 0.
            this.EnrollData.UpdateAccessPointId(this.ChooseAccessPointResult.SelectedDeviceDetail.AccessPointId);

            string navigationPath;
            // if AccessPropertyidentifier already determined the user will navigate to EnrollmentHintPage
            if (!this.EnrollData.HasAccessProperty())
            {
                navigationPath = "ChooseFingerPage"; //immer mit Fingerabdruck beginnen!
            }
            else
            {
                navigationPath = "EnrollmentHintPage";
                // Only the hint page gets the EnrollmentData, because a finger is already chosen;
                // ChooseFingerPage receives no parameters.
                navigationParameters = new NavigationParameters()
                {
                    { "EnrollmentData", this.EnrollData }
                };
            }
            // The trait is set to Finger on both branches, so this step never offers another
            // access property type.
            this.ChooseAccessPropertyTraitResult = new ChooseAccessPropertyTypeResult(AccessPropertyTypeEnum.Finger);

            return new WizardNavigationResult(navigationPath, navigationParameters);
        }


        public  WizardNavigationResult CompleteMoveToAccessPointStep(ChooseAccessPointResult chooseAccessPointResult)
        {
            // A null result throws before any state changes, so an earlier choice is kept.
            this.ChooseAccessPointResult = chooseAccessPointResult ?? throw new ArgumentNullException(nameof(chooseAccessPointResult));

            var navigationResult = new WizardNavigationResult("MoveToAccessPointPage", null);

            return navigationResult;
        }


        public WizardNavigationResult CompleteChooseAccessPropertyTypeStep(ChooseAccessPropertyTypeResult chooseAccessPropertyTypeResult)
        {
            this.ChooseAccessPropertyTraitResult = chooseAccessPropertyTypeResult;

            string navigationPath;

            // Every type other than Finger ends the wizard and goes back to the dashboard; the
            // leading slash makes Prism navigate absolutely.
            if (this.ChooseAccessPropertyTraitResult.SelectedAccessPropertyType == AccessPropertyTypeEnum.Finger)
            {
                navigationPath = "ChooseFingerPage";
            }
            else
            {
                navigationPath = "/DashboardMainPage";
            }

            var navigationResult = new WizardNavigationResult(navigationPath, null);
            return navigationResult;
        }


        public Task<WizardNavigationResult> StartEnrollNewAccessPropertyAsync(EnrollmentData data)
        {
            this.EnrollData = data;
            // No awaiting is needed, so this returns an already completed task.
            return Task.FromResult(new WizardNavigationResult("ChooseAccessPointPage", null));
        }

        #endregion Methods
    }
}
