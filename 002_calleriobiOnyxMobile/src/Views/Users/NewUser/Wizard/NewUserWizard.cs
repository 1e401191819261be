/*
 * Tracks a new-user wizard and maps each finished step to the next page route and its navigation
 * parameters, wrapped in a WizardNavigationResult. The user step's result and the chosen group id
 * are kept between steps. CreatedNewUser and AssignedFunctionForUser pick success, failure or
 * follow-up pages from the creation outcome and the user's rights. Reset clears the kept step data
 * so the wizard can be run again.
 */
using System;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Shared.Models.DTO.User;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Users.NewUser.Wizard
{
    public class NewUserWizard : INewUserWizard
    {
        public UserStepResult UserStepResult { get; private set; }

        public int GroupId { get; private set; }

        public WizardNavigationResult StartNewUser() =>
            new WizardNavigationResult("SetRightsPage", new NavigationParameters { { "ExistingUser", false } });

        public WizardNavigationResult ExitNewUser() =>
            new WizardNavigationResult("/DashboardMainPage?selectedTab=UserOverviewPage");

        public WizardNavigationResult FinishedNewUser() => new WizardNavigationResult("ChooseAccessPointPage");

        public WizardNavigationResult CompleteUserStep(UserStepResult result)
        {
            // A null result throws before assignment, so any earlier UserStepResult stays in
            // place.
            UserStepResult = result ?? throw new ArgumentNullException(nameof(result));
            return new WizardNavigationResult("AddToGroupPage");
        }

        public void CompleteAddGroupStep(int groupId)
        {
            GroupId = groupId;
        }

        public WizardNavigationResult CreatedNewUser(bool createdUser, Guid? userId, bool allowBluetoothOpening,
            bool allowDevicesPersons, IDeviceConnection device = null)
        {
            INavigationParameters parameters = null;

            // An id of Guid.Empty counts as failure even when createdUser is true, while a null id
            // with createdUser true does not. Both rights flags are passed on so the failure page
            // can show them.
            if (!createdUser || (userId != null && userId == Guid.Empty))
            {
                parameters = new NavigationParameters {
                    { "AllowDevicesPersons", allowDevicesPersons },
                    { "AllowBluetoothOpening", allowBluetoothOpening }
                };

                return new WizardNavigationResult("AddUserFailedPage", parameters);
            }

            // Without an id, parameters stay null for every page chosen below.
            if (userId != null)
            {
                parameters = new NavigationParameters { { "SelectedUserId", userId.Value } };
            }

            // Device and person rights take precedence: with both flags true this branch wins and
            // the Bluetooth branch is skipped.
            if (allowDevicesPersons)
            {
                return new WizardNavigationResult("InvitationCodeLMPage", parameters);
            }

            if (allowBluetoothOpening)
            {
                // For example, a null userId, or a device whose type IsDline accepts, goes to
                // InvitationCodeLMPage instead of function assignment.
                if (userId == null || (device != null && DeviceTypeHelper.IsDline(device.DeviceType)))
                {
                    return new WizardNavigationResult("InvitationCodeLMPage", parameters);
                }

                // A fresh parameter set is built here, so SelectedUserId is added again alongside
                // the assignment flags.
                var navigationParameters = new NavigationParameters {
                    { "SelectedUserId", userId.Value },
                    { "IsSmartphoneAssignment", true },
                    { "IsCreateUserWizard", true }
                };

                return new WizardNavigationResult("AssignedFunctionsPage", navigationParameters);
            }

            // Reached only when both rights flags are false.
            return new WizardNavigationResult("AddUserSuccessPage", parameters);
        }

        public WizardNavigationResult AssignedFunctionForUser(Guid? userId)
        {
            INavigationParameters parameters = null;

            // A null id is not a failure here: it skips to InvitationCodeLMPage with null
            // parameters.
            if (userId != null && userId == Guid.Empty)
            {
                parameters = new NavigationParameters {
                    { "AllowDevicesPersons", false },
                    { "AllowBluetoothOpening", true }
                };

                return new WizardNavigationResult("AddUserFailedPage", parameters);
            }

            if (userId != null)
            {
                parameters = new NavigationParameters { { "SelectedUserId", userId.Value } };
            }

            return new WizardNavigationResult("InvitationCodeLMPage", parameters);
        }

        public bool InviteExistingUser { get; set; }

        /// <summary>
        /// InviteExistingUser is not cleared here.
        /// </summary>
        public void Reset()
        {
            UserStepResult = null;
            GroupId = 0;
        }

        public UserRole UserRightsToUserRole(bool allowBluetoothOpening, bool allowDevicesPersons)
        {
            // Worked cases: (true, true) and (false, true) give Administrator, (true, false) gives
            // User, and (false, false) gives Unspecified.
            return allowDevicesPersons ? UserRole.Administrator :
                allowBluetoothOpening ? UserRole.User : UserRole.Unspecified;
        }
    }
}
