using System;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Views.Users.NewUser.Wizard;
using callerio.biOnyx.Shared.Models.DTO.User;

namespace callerio.biOnyx.Mobile.Views.Users.NewUser.Services
{
    /// <summary>
    /// Creates users and sets their rights, through the cloud or on the device in local mode.
    /// </summary>
    public interface INewUserService
    {
        /// <summary>
        /// Creates the user of the wizard's user step in the given group; an empty Guid means the
        /// user limit is reached.
        /// </summary>
        Task<Guid> CreateNewUserAsync(UserStepResult userStepResult, UserRole userRole, int groupId);

        Task UpdateUserPermissionsAsync(Guid userId, UserSystemPermissionDTO permissions);
    }
}
