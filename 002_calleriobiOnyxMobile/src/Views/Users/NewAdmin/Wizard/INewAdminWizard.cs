/*
 * Declares the steps of the new-admin wizard. Each method returns the WizardNavigationResult for
 * the page to open next, and AdminStepResult exposes the admin step's data to the later steps.
 */
using callerio.biOnyx.Mobile.Common.Wizard;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Users.NewAdmin.Wizard
{
    public interface INewAdminWizard
    {
        AdminStepResult AdminStepResult { get; }

        WizardNavigationResult GoToAddAdmin(string canAddAdministrator = null, string canAddUser = null);

        WizardNavigationResult ExitAddAdmin();

        WizardNavigationResult FinishedAddAdmin();

        /// <summary>
        /// In the shown implementation this overload stores the result and moves on to group
        /// selection, while the parameterless overload leaves the wizard.
        /// </summary>
        WizardNavigationResult FinishedAddAdmin(AdminStepResult result);

        WizardNavigationResult GoToAddGroup();

        WizardNavigationResult FinishedAddGroup(int groupId, NavigationParameters param = null);

        WizardNavigationResult GoToSendInvitation(NavigationParameters param = null);

        WizardNavigationResult FinishedSendInvitation(string invitationCode, string toEmail);
    }
}
