using System;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Shared.Models.DTO.User;

namespace callerio.biOnyx.Mobile.Views.Users.NewUser.Wizard
{
    /// <summary>
    /// Steps of adding a user: user data, group, rights, functions; each call returns where to
    /// navigate next.
    /// </summary>
    public interface INewUserWizard
    {
        UserStepResult UserStepResult { get; }

        int GroupId { get; }

        bool InviteExistingUser { get; set; }

        WizardNavigationResult StartNewUser();

        WizardNavigationResult ExitNewUser();

        WizardNavigationResult CompleteUserStep(UserStepResult result);

        void CompleteAddGroupStep(int groupId);

        /// <summary>
        /// Leads on from the user's creation; callers that set no rights (the group step, or the
        /// person page with a single group) give neither Bluetooth opening nor device persons.
        /// </summary>
        WizardNavigationResult CreatedNewUser(bool createdUser, Guid? userId, bool allowBluetoothOpening = false,
            bool allowDevicesPersons = false, IDeviceConnection device = null);

        WizardNavigationResult AssignedFunctionForUser(Guid? userId);

        void Reset();

        UserRole UserRightsToUserRole(bool allowBluetoothOpening, bool allowDevicesPersons);
    }
}
