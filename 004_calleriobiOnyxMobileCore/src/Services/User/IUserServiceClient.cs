using callerio.biOnyx.Mobile.Core.DataAccess;
using callerio.biOnyx.Shared.Models.DTO.Function;
using callerio.biOnyx.Shared.Models.DTO.Log;
using callerio.biOnyx.Shared.Models.DTO.Notification;
using callerio.biOnyx.Shared.Models.DTO.User;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Services.User
{
    /// <summary>
    /// Contract for users, their systems, permissions, notifications, logs and key backups.
    /// </summary>
    public interface IUserServiceClient
    {
        /// <summary>
        /// Resend the email change link.
        /// </summary>
        /// <param name="twoLetterIsoLangCode">The user's language two letter code.</param>
        Task ResendEmailChangeEmailAsync(string twoLetterIsoLangCode);

        /// <summary>
        /// Create a non admin user account.
        /// </summary>
        /// <returns>Returns the id of the created or updated user.</returns>
        Task<Guid> CreateOrUpdateNonAdminUserAsync(Guid userId, CreateOrUpdateUserDTO user);

        /// <summary>
        /// According to branding concept the admin can only update its own user
        /// </summary>
        /// <param name="user">user details</param>
        Task<Guid> UpdateAdminUserAsync(Guid userId, CreateOrUpdateUserDTO user);

        /// <summary>
        /// The content type must describe the format of the image stream.
        /// </summary>
        Task SaveProfileImageForUserAsync(Guid userId, Stream imageStream, string contentType);

        /// <summary>
        /// Gets the current user.
        /// </summary>
        /// <returns>Returns the UserDTO object with the information about the current user.</returns>
        Task<UserDTO> GetCurrentUserAsync(bool refresh = false);

        /// <summary>
        /// Gets the current user and its systems.
        /// </summary>
        /// <returns>Returns the UserDTO object with the information about the current user.</returns>
        Task<UserDTO> GetCurrentUserAndSystemsAsync(bool refresh = false);

        /// <summary>
        /// Gets the user overview and key backup (when the user is administrator).
        /// </summary>
        Task<UserOverviewAndBackupDTO> GetUserOverviewAndKeyBackupAsync(Guid systemId);

        /// <summary>
        /// Constructs the endpoint needed for the profile picture for an user.
        /// </summary>
        /// <returns>Returns the profile picture endpoint needed for an user.</returns>
        string ConstructProfilePictureEndpoint(Guid? userId);

        /// <summary>
        /// Gets the users overview for the current system.
        /// </summary>
        /// <returns>Returns the UserOverviewDTO objects with the information about the users.</returns>
        Task<IEnumerable<UserOverviewDTO>> GetUserOverviewForCurrentSystemAsync();

        /// <summary>
        /// Details for one user by id.
        /// </summary>
        Task<UserDetailsDTO> GetDetailsForUserAsync(Guid userId);
        /// <summary>
        /// Overload that reads through the given data access instead of the default one.
        /// </summary>
        Task<UserDetailsDTO> GetDetailsForUserAsync(IDataAccess dataAccessGoodNature, Guid userId);

        Task<UserDTO> GetSystemOwnerAsync(Guid systemId);

        Task<IEnumerable<UserSystemDTO>> GetSystemsForCurrentUserAsync(bool refresh = false);

        /// <summary>
        /// Without an explicit role the user is onboarded as DeviceAdmin; the location name may be
        /// left out.
        /// </summary>
        Task<UserDTO> OnboardUserAsync(string twoLetterIsoLangCode, string locationName = null, UserRole userRole = UserRole.DeviceAdmin);

        Task<Guid> ChangeEmailAsync(string newEmail, string twoLetterIsoLangCode);

        Task UpdateUserPermissionsForCurrentSystemAsync(Guid userId, Guid systemId, UserSystemPermissionDTO permissions);

        /// <summary>
        /// Remove an user from a system.
        /// </summary>
        /// <param name="userId">Id of the user to be removed</param>
        /// <returns>Task</returns>
        Task RemoveFromSystemAsync(Guid userId);

        /// <summary>
        /// UserService only, deletes your own user object and your system
        /// if, and only if you have one single administration right
        /// and no other user is associated with your system
        /// </summary>
        /// <returns>Task</returns>
        Task FullyDeleteSystemAdministratorAndSystemAsync(DeleteSysAdminAndSystemDto request);

        /// <summary>
        /// Gets all function that a user has access to and have the immediate access properties.
        /// </summary>
        Task<IEnumerable<FunctionOverviewDTO>> GetFunctionsForUserAsync(Guid userId);

        Task ResetProfileImageForUserAsync(Guid userId);

        /// <summary>
        /// Gets all functions for a user in the current system with their respective access properties.
        /// </summary>
        Task<IEnumerable<FunctionOverviewDTO>> GetFunctionsForUserWithAccessPropertiesAsync(Guid userId);

        /// <summary>
        /// Call after access properties change so GetFunctionsForUserWithAccessPropertiesAsync
        /// reloads.
        /// </summary>
        void InvalidateCacheForFunctionsForUserWithAccessProperties(Guid userId);

        /// <summary>
        /// Gets all the logs for the user and system.
        /// </summary>
        /// <returns>Returns the LogOverviewDTO objects of the user.</returns>
        Task<IEnumerable<LogOverviewDTO>> GetLogsForUserAsync(Guid userId);

        Task AcceptEmailConfirmationAsync(Guid emailConfirmationId);
        
        Task EnableUserAsync(Guid userId);
        
        Task DisableUserAsync(Guid userId);

        /// <summary>
        /// The two flags choose between cached data, a forced refresh or an interval-driven
        /// refresh.
        /// </summary>
        Task<IEnumerable<NotificationOverviewDTO>> GetNotificationsForUserAsync(Guid userId, bool refresh = false, bool intervalRefresh = false);

        Task DeleteNotificationForUserAsync(Guid userId, string notificationId);

        Task DeleteAllNotificationsForUserAsync(Guid userId);

        Task<bool> UserEmailExistsAsync(string email);

        /// <summary>
        /// Clears the cached user overview.
        /// </summary>
        void InvalidateOverviewCache();

        /// <summary>
        /// Clears the cached current user so GetCurrentUserAsync reads it again.
        /// </summary>
        void InvalidateCurrentUserCache();

        /// <summary>
        /// Create or update a key backup for an user.
        /// </summary>
        /// <returns>Returns whether the key backup was stored.</returns>
        Task<bool> CreateOrUpdateKeyBackupAsync(Guid userId, Guid systemId, UserKeyBackupDTO userKeyBackup);

        /// <summary>
        /// Reads the backup stored for the user.
        /// </summary>
        Task<UserKeyBackupDTO> GetKeyBackupAsync(Guid userId);
        
        Task<Guid> GetUserByEmailAsync(string email);

        /// <summary>
        /// Unlike RemoveFromSystemAsync, the target system is named explicitly.
        /// </summary>
        Task RemoveFromSpecifiedSystemAsync(Guid userId, Guid systemId);

        Task<OutdatedApiDTO> GetCurrentUserForOutdatedApiAsync();
    }
}
