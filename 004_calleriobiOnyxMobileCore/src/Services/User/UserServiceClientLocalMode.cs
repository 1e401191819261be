/*
 * Serves user queries and edits in local mode from a system model held by the state synchronizer.
 * Read methods load that model and map its users, access properties and functions into the shared
 * DTOs. Each user gets one SystemRoleDTO for the local system, with permissions derived from the
 * role by GetPermissionsForUserRole. Write methods follow a load, mutate, save order: LoadAsync
 * returns the model, entries are changed in place, then SaveAsync persists the whole model. The
 * synchronizer is fetched from its provider on each access, and the app state service supplies the
 * connected device's serial number for function listings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.DataAccess;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.LocalMode;
using callerio.biOnyx.Mobile.Core.LocalMode.DataModel;
using callerio.biOnyx.Mobile.Core.Services.AccessProperty;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Easemate;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.Function;
using callerio.biOnyx.Shared.Models.DTO.Log;
using callerio.biOnyx.Shared.Models.DTO.Notification;
using callerio.biOnyx.Shared.Models.DTO.Relay;
using callerio.biOnyx.Shared.Models.DTO.User;

namespace callerio.biOnyx.Mobile.Core.Services.User
{
    public class UserServiceClientLocalMode : IUserServiceClient
    {
        /// <summary>
        /// Holds the source of the synchronizer that owns the local system model. It is read
        /// through StateSynchronizer on every use rather than stored, so each call uses whatever
        /// client the provider holds at that moment.
        /// </summary>
        private readonly IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider;

        /// <summary>
        /// Used only by the function listing, to stamp each returned function with the serial
        /// number of the current device connection.
        /// </summary>
        private readonly IAppStateService appStateService;

        /// <summary>
        /// Used by RemoveFromSystemAsync to delete a removed user's access properties when the
        /// system has no mobile reader.
        /// </summary>
        private readonly AccessPropertyServiceClientLocalMode accessPropertyClient ;
        
        private IStateSynchronizer StateSynchronizer => stateSynchronizerProvider.ServiceClient;


        /// <summary>
        /// All three dependencies are required; a null argument throws ArgumentNullException naming
        /// it, so the other members use the fields without further checks.
        /// </summary>
        public UserServiceClientLocalMode(
            IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider,
            AccessPropertyServiceClientLocalMode accessPropertyClient,
            IAppStateService appStateService)
        {
            this.stateSynchronizerProvider = stateSynchronizerProvider ?? throw new ArgumentNullException(nameof(stateSynchronizerProvider));
            this.accessPropertyClient = accessPropertyClient ?? throw new ArgumentNullException(nameof(accessPropertyClient));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
        }
        
        public Task AcceptEmailConfirmationAsync(Guid emailConfirmationId)
        {
            throw new NotImplementedException();
        }

        public Task<Guid> ChangeEmailAsync(string newEmail, string twoLetterIsoLangCode)
        {
            throw new NotImplementedException();
        }

        public string ConstructProfilePictureEndpoint(Guid? userId)
        {
            throw new NotImplementedException();
        }

        public Task<bool> CreateOrUpdateKeyBackupAsync(Guid userId, Guid systemId, UserKeyBackupDTO userKeyBackup)
        {
            throw new NotImplementedException();
        }

        public Task<Guid> CreateOrUpdateNonAdminUserAsync(Guid userId, CreateOrUpdateUserDTO user)
        {
            throw new NotImplementedException();
        }

        public Task DeleteAllNotificationsForUserAsync(Guid userId)
        {
            throw new NotImplementedException();
        }

        public Task DeleteNotificationForUserAsync(Guid userId, string notificationId)
        {
            throw new NotImplementedException();
        }

        public Task DisableUserAsync(Guid userId)
        {
            throw new NotImplementedException();
        }

        public Task EnableUserAsync(Guid userId)
        {
            throw new NotImplementedException();
        }

        public Task FullyDeleteSystemAdministratorAndSystemAsync(DeleteSysAdminAndSystemDto request)
        {
            throw new NotImplementedException();
        }

        public Task<UserDTO> GetCurrentUserAndSystemsAsync(bool refresh = false)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The refresh flag is not consulted. The user is mapped to a UserDTO carrying exactly one
        /// system role, whose SystemId is the local system's id.
        /// </summary>
        public async Task<UserDTO> GetCurrentUserAsync(bool refresh = false)
        {
            // Unlike the other readers, this asks the synchronizer directly for the current user
            // paired with the local system, instead of searching the cached Users collection.
            var (user, localModeSystem) = await StateSynchronizer.GetCurrentUserAsync().ConfigureAwait(false);
            
            // user dto
            return new UserDTO()
            {
                UserId = user.Id,
                DisplayName = user.Name,
                AdditionalInfo = user.AdditionalInfo,
                SystemRoles = new []
                {
                    new SystemRoleDTO()
                    {
                        SystemId = localModeSystem.Id,
                        UserRole = user.Role,
                        Permissions = GetPermissionsForUserRole(user.Role)
                    }
                }
            };
        }

        public Task<OutdatedApiDTO> GetCurrentUserForOutdatedApiAsync()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reads the cached model rather than calling LoadAsync, and builds the nested UserDTO the
        /// same way as GetCurrentUserAsync; UserRole is repeated at the top level.
        /// </summary>
        public async Task<UserDetailsDTO> GetDetailsForUserAsync(Guid userId)
        {
            var localModeSystem = await StateSynchronizer.LoadFromCacheAsync().ConfigureAwait(false);
            
            var user = localModeSystem.Users.Find(userId);
            
            return new UserDetailsDTO
            {
                User = new UserDTO()
                {
                    UserId = user.Id,
                    DisplayName = user.Name,
                    AdditionalInfo = user.AdditionalInfo,
                    SystemRoles = new[]
                    {
                        new SystemRoleDTO()
                        {
                            SystemId = localModeSystem.Id,
                            UserRole = user.Role,
                            Permissions = GetPermissionsForUserRole(user.Role)
                        }
                    },
                },
                UserRole = user.Role,
                AccessProperties = localModeSystem.AccessProperties
                                                  .Where(x => x.Enrolled.GetValueOrDefault() && x.UserId == userId)
                                                  .GroupBy(x => x.Type)
                                                  .Select(x => new AccessPropertyOverviewDTO
                                                  {
                                                      Type = x.Key,
                                                      EnrollmentCount = x.Count()
                                                  })
                                                  .ToArray()
            };
        }

        public Task<UserDetailsDTO> GetDetailsForUserAsync(IDataAccess dataAccessGoodNature, Guid userId)
        {
            throw new NotImplementedException();
        }

        public Task<IEnumerable<FunctionOverviewDTO>> GetFunctionsForUserAsync(Guid userId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Lists the functions whose ids appear in the AssignedFunctions of the user's
        /// MobileAccessApp access property, skipping any whose RelayOperation is None.
        /// </summary>
        public async Task<IEnumerable<FunctionOverviewDTO>> GetFunctionsForUserWithAccessPropertiesAsync(Guid userId)
        {
            var localModeSystem = await StateSynchronizer.LoadFromCacheAsync();

            // First requires the user to have a MobileAccessApp property; with none, the call
            // fails with an exception rather than returning an empty list.
            var assignedFunctions = localModeSystem.AccessProperties
                .First(ap => ap.UserId == userId && ap.Type == AccessPropertyTypeEnum.MobileAccessApp)
                .AssignedFunctions;
            
            // Where and Select are deferred, so filtering and mapping run when the caller
            // enumerates the result. CurrentDeviceConnection is therefore read at that time, once
            // per returned function. Every entry reports Online and takes that serial number as
            // DeviceId.
            return localModeSystem.Functions
                .Where(f => f.RelayOperation != RelayOperationEnum.None && assignedFunctions.Contains(f.Id))
                .Select(f => new FunctionOverviewDTO()
                {
                    Id = f.Id,
                    RelayId = f.RelayId,
                    Name = f.Name,
                    Type = f.FunctionType,
                    Operation = f.RelayOperation,
                    Duration = f.Duration,
                    OnlineStatus = DeviceOnlineStatus.Online,
                    DeviceId = appStateService.CurrentDeviceConnection.SerialNumber,
                });
        }

        /// <summary>
        /// Completes at once with a null backup for any userId, so callers must handle a null
        /// result.
        /// </summary>
        public Task<UserKeyBackupDTO> GetKeyBackupAsync(Guid userId)
        {
            return Task.FromResult((UserKeyBackupDTO)null);
        }

        public Task<IEnumerable<LogOverviewDTO>> GetLogsForUserAsync(Guid userId)
        {
            throw new NotImplementedException();
        }

        public Task<IEnumerable<NotificationOverviewDTO>> GetNotificationsForUserAsync(Guid userId, bool refresh = false, bool intervalRefresh = false)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// systemId is not consulted. The first entry in the cached Users collection is treated as
        /// the owner, so that collection's order decides the result.
        /// </summary>
        public async Task<UserDTO> GetSystemOwnerAsync(Guid systemId)
        {
            var localModeSystem = await StateSynchronizer.LoadFromCacheAsync().ConfigureAwait(false);
                
            var user = localModeSystem.Users.First();
            return new UserDTO()
            {
                UserId = user.Id,
                DisplayName = user.Name,
                AdditionalInfo = user.AdditionalInfo,
                SystemRoles = new[]
                {
                    new SystemRoleDTO()
                    {
                        SystemId = localModeSystem.Id,
                        UserRole = user.Role,
                        Permissions = GetPermissionsForUserRole(user.Role)
                    }
                }
            };
        }

        public Task<IEnumerable<UserSystemDTO>> GetSystemsForCurrentUserAsync(bool refresh = false)
        {
            throw new NotImplementedException();
        }

        public Task<Guid> GetUserByEmailAsync(string email)
        {
            throw new NotImplementedException();
        }

        public Task<UserOverviewAndBackupDTO> GetUserOverviewAndKeyBackupAsync(Guid systemId)
        {
            throw new NotImplementedException();
        }

        public async Task<IEnumerable<UserOverviewDTO>> GetUserOverviewForCurrentSystemAsync()
        {
            // Each cached user becomes an overview, and the Select is deferred until the caller
            // enumerates it.
            var localModeSystem = await StateSynchronizer.LoadFromCacheAsync().ConfigureAwait(false);

            // IsInvited is true only when an invitation token exists and has a TokenId; a null
            // token yields false through the null-conditional.
            return localModeSystem.Users.Select(user => new UserOverviewDTO()
            {
                UserId = user.Id,
                Name = user.Name,
                UserRole = user.Role,
                IsInvited = user.InvitationToken?.TokenId != null
            });
        }

        public void InvalidateCacheForFunctionsForUserWithAccessProperties(Guid userId)
        {
        }

        public void InvalidateCurrentUserCache()
        {
        }

        public void InvalidateOverviewCache()
        {
        }

        public Task<UserDTO> OnboardUserAsync(string twoLetterIsoLangCode, string locationName = null, UserRole userRole = UserRole.SystemAdmin)
        {
            throw new NotImplementedException();
        }

        public Task RemoveFromSpecifiedSystemAsync(Guid userId, Guid systemId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Nothing is deleted or saved when the user is not found or Remove reports false; the
        /// model is saved only after a successful removal.
        /// </summary>
        public async Task RemoveFromSystemAsync(Guid userId)
        {
            var localModeSystem = await StateSynchronizer.LoadAsync(false, CancellationToken.None, true).ConfigureAwait(false);
            
            var user = localModeSystem.Users.TryFind(userId);

            if (user != null && localModeSystem.Users.Remove(user))
            {
                // Any single device of type MobileReader is enough to skip the deletion, leaving
                // the user's access properties in the model.
                var mobileReader = localModeSystem.Devices.FirstOrDefault(d => d.DeviceType == DeviceTypeEnum.MobileReader);
                if (mobileReader == null)
                {
                    // access properties are only removed from storage one by anker by itself, only mobile readers need the users access properties, 
                    // because they are stored as key list on the device, otherwise they behave like every other auth method
                    await accessPropertyClient.DeleteAllAccessPropertiesOfUserCoreAsync(userId, localModeSystem).ConfigureAwait(false);
                }

                // The save comes after the access property deletion, which receives this same
                // model object, so one save persists the removed user together with whatever that
                // deletion changed in the model.
                await StateSynchronizer.SaveAsync(localModeSystem).ConfigureAwait(false);
            }
        }

        public Task ResendEmailChangeEmailAsync(string twoLetterIsoLangCode)
        {
            throw new NotImplementedException();
        }

        public Task ResetProfileImageForUserAsync(Guid userId)
        {
            throw new NotImplementedException();
        }

        public Task SaveProfileImageForUserAsync(Guid userId, Stream imageStream, string contentType)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Only Name and AdditionalInfo are copied from the DTO; the role, mobile clients and
        /// invitation token stay as they were. Returns the stored user's Id.
        /// </summary>
        public async Task<Guid> UpdateAdminUserAsync(Guid userId, CreateOrUpdateUserDTO user)
        {
            var localModeSystem = await StateSynchronizer.LoadAsync(false, CancellationToken.None, true).ConfigureAwait(false);
            
            var userModel = localModeSystem.Users.Find(userId);
            
            userModel.Name = user.Name;
            userModel.AdditionalInfo = user.AdditionalInfo;
                
            await StateSynchronizer.SaveAsync(localModeSystem).ConfigureAwait(false);
                
            return userModel.Id;
        }

        public async Task UpdateUserPermissionsForCurrentSystemAsync(Guid userId, Guid systemId,
            UserSystemPermissionDTO permissions)
        {
            // systemId is not consulted; the change applies to the one local model. Clearing the
            // invitation token for every update, including one to None, makes the user show
            // IsInvited false in GetUserOverviewForCurrentSystemAsync afterwards.
            var localModeSystem = await StateSynchronizer.LoadAsync(false, CancellationToken.None, true).ConfigureAwait(false);
            
            var user = localModeSystem.Users.Find(userId);
	        
            // resolve all pending invitations
            user.InvitationToken = null;
	        
            // A placeholder mobile client is added only when the user has none and the new role
            // is other than None, so repeated role changes add at most one placeholder.
            if (user.MobileClients.Count == 0 && permissions.UserRole != UserRole.None)
            {
                // Example: a user with no mobile clients who is moved to Guest gets one client
                // with a new random id, the localized Invited text as DeviceName and the string
                // "Unknown" as DeviceType.
                user.MobileClients.Add(new MobileClient(Guid.NewGuid())
                {
                    DeviceName = Translations.Invited,
                    DeviceType = DeviceType.Unknown.ToString(),
                });
            }

            // The role is assigned after the placeholder check, so that check reads the requested
            // role from permissions, not the stored one.
            user.Role = permissions.UserRole;

            // One save persists the cleared token, any placeholder client and the new role
            // together.
            await StateSynchronizer.SaveAsync(localModeSystem).ConfigureAwait(false);
        }

        public Task<bool> UserEmailExistsAsync(string email)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Admin gets scope, user and credential management, function and device editing rights. Guest gets the two
        /// scope rights only. Any other role, including SystemAdmin, gets an empty list, never
        /// null.
        /// </summary>
        private IList<UserPermissionDTO> GetPermissionsForUserRole(UserRole userRole)
        {
            // A new list is built on each call, so every SystemRoleDTO gets its own list. Example:
            // Admin yields nine entries, Guest yields two.
            var permissions = new List<UserPermissionDTO>();

            if (userRole == UserRole.Admin)
            {
                permissions.Add(new UserPermissionDTO(PermissionGroupEnum.Scope, PermissionTypeEnum.MyProperty));
                permissions.Add(new UserPermissionDTO(PermissionGroupEnum.Scope, PermissionTypeEnum.Guest));
                permissions.Add(new UserPermissionDTO(PermissionGroupEnum.UsersAccessProperties, PermissionTypeEnum.Manage));
                permissions.Add(new UserPermissionDTO(PermissionGroupEnum.UsersAccessProperties, PermissionTypeEnum.AccessProperties));
                permissions.Add(new UserPermissionDTO(PermissionGroupEnum.UsersAccessProperties, PermissionTypeEnum.Log));
                permissions.Add(new UserPermissionDTO(PermissionGroupEnum.Functions, PermissionTypeEnum.Manage));
                permissions.Add(new UserPermissionDTO(PermissionGroupEnum.Functions, PermissionTypeEnum.Use));
                permissions.Add(new UserPermissionDTO(PermissionGroupEnum.Functions, PermissionTypeEnum.ProgramSchedules));
                permissions.Add(new UserPermissionDTO(PermissionGroupEnum.SystemManagement, PermissionTypeEnum.Modify));
            }
            else if (userRole == UserRole.Guest)
            {
                permissions.Add(new UserPermissionDTO(PermissionGroupEnum.Scope, PermissionTypeEnum.MyProperty));
                permissions.Add(new UserPermissionDTO(PermissionGroupEnum.Scope, PermissionTypeEnum.Guest));
            }

            return permissions;
        }
    }
}
