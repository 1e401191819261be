using System.Collections.Generic;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Controls.Functions;
using callerio.biOnyx.Shared.Models.DTO;

namespace callerio.biOnyx.Mobile.Views.Function.AssignFunction.Wizard
{
    /// <summary>
    /// Steps of assigning functions to a finger or user; each call returns where to navigate next.
    /// </summary>
    public interface IAssignFunctionWizard
    {
        /// <summary>
        /// The data of the running assignment; set by StartFunctionAssignment.
        /// </summary>
        AssignFunctionData AssignFunctionData { get; }

        /// <summary>
        /// Goes to the list of functions that can still be assigned.
        /// </summary>
        WizardNavigationResult AddFunction(IEnumerable<FunctionViewModel> alreadyAssignedFunctions);

        /// <summary>
        /// Goes to the success or the failure page of the assignment.
        /// </summary>
        WizardNavigationResult AssignedFunctions(bool success);

        /// <summary>
        /// Goes to the assignment of functions to the given finger.
        /// </summary>
        WizardNavigationResult AssignFunctions(FingerDTO fingerDTO);

        /// <summary>
        /// Leaves the assignment, or starts it again when retry is set.
        /// </summary>
        WizardNavigationResult CancelFunctionAssignment(bool retry);

        WizardNavigationResult FinishFunctionAssignment();

        WizardNavigationResult NoFunctionsAvailable();

        WizardNavigationResult StartFunctionAssignment(AssignFunctionData assignFunctionData);
    }
}
