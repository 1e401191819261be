/*
 * Implements the admin wizard as a chain of routes: add-person page, group assignment, invitation
 * page, then a success page. The only state is AdminStepResult: FinishedAddAdmin(result) stores it
 * and FinishedAddGroup then writes the group id into it. That overload must therefore run before
 * FinishedAddGroup. Exit and the parameterless finish both leave through the same absolute
 * dashboard route.
 */
using callerio.biOnyx.Mobile.Common.Wizard;
using Prism.Common;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Users.NewAdmin.Wizard
{
    public class NewAdminWizard : INewAdminWizard
    {
        /// <inheritdoc />
        public AdminStepResult AdminStepResult { get; private set; }

        /// <inheritdoc />
        public WizardNavigationResult GoToAddAdmin(string canAddAdministrator = null, string canAddUser = null)
        {
            NavigationParameters navParams = null;
            // Parameters are attached only when canAddAdministrator is non-empty; a canAddUser
            // value given alone is dropped. When they are attached, canAddUser is added even if it
            // is null. The keys are used exactly as spelled, so the receiving page must read the
            // same strings.
            if (!string.IsNullOrEmpty(canAddAdministrator))
            {
                navParams = new NavigationParameters();
                navParams.Add("CanAddAministrator", canAddAdministrator);
                navParams.Add("CanAddUser", canAddUser);
            }

            return new WizardNavigationResult("AddNewPersonPage", navParams);
        }

        /// <inheritdoc />
        public WizardNavigationResult ExitAddAdmin()
        {
            // The leading slash makes this a Prism absolute navigation, which replaces the
            // navigation stack instead of pushing onto it. selectedTab picks the user overview
            // tab.
            return new WizardNavigationResult("/DashboardMainPage?selectedTab=UserOverviewPage");
        }

        /// <inheritdoc />
        public WizardNavigationResult FinishedAddAdmin()
        {
            return new WizardNavigationResult("/DashboardMainPage?selectedTab=UserOverviewPage");
        }

        /// <inheritdoc />
        public WizardNavigationResult FinishedAddAdmin(AdminStepResult result)
        {
            this.AdminStepResult = result;
            return GoToAddGroup();
        }

        /// <inheritdoc />
        public WizardNavigationResult GoToAddGroup() =>
            new WizardNavigationResult("AddAdminToGroupPage");

        /// <inheritdoc />
        public WizardNavigationResult FinishedAddGroup(int groupId, NavigationParameters param = null)
        {
            // Precondition: FinishedAddAdmin(result) must already have stored a result. Otherwise
            // AdminStepResult is null here and this line throws.
            AdminStepResult.GroupId = groupId;

            return GoToSendInvitation(param);
        }

        /// <inheritdoc />
        public WizardNavigationResult GoToSendInvitation(NavigationParameters param = null)
        {
            // The caller's parameters are passed through unchanged; with none, the page opens
            // without parameters.
            if (param != null)
            {
                return new WizardNavigationResult("SendInvitationPage", param);
            }
            else
            {
                return new WizardNavigationResult("SendInvitationPage");
            }
        }

        public WizardNavigationResult FinishedSendInvitation(string invitationCode, string toEmail)
        {
            NavigationParameters par = new NavigationParameters();
            // nameof yields the keys "invitationCode" and "toEmail", so renaming these parameters
            // also changes the keys the success page receives.
            par.Add(nameof(invitationCode), invitationCode);
            par.Add(nameof(toEmail), toEmail);
            return new WizardNavigationResult("SendInvitationSuccessPage", par);
        }
    }
}
