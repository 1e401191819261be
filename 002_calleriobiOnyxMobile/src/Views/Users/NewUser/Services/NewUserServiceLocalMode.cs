/*
 * Creates users and changes their permissions in local mode by loading the whole local system
 * state, mutating it in memory and saving it back through the state synchronizer. A new user gets
 * a fresh id and a NavigatorFinger access property. Unless the role is None, the new user also
 * gets a placeholder mobile client named with the Invited translation. AssignFirstFunction links a
 * System user's finger access property to the system's function when exactly one function exists.
 * Both public methods follow the same load, modify, save order, so nothing is persisted if an
 * earlier step throws.
 */
using callerio.biOnyx.Mobile.Core.LocalMode;
using callerio.biOnyx.Mobile.Core.LocalMode.DataModel;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Views.Users.NewUser.Wizard;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;
using callerio.biOnyx.Shared.Models.DTO.User;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Function = callerio.biOnyx.Mobile.Core.LocalMode.DataModel.Function;

namespace callerio.biOnyx.Mobile.Views.Users.NewUser.Services
{
    public class NewUserServiceLocalMode : INewUserService
    {
        private readonly IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider;

        private IStateSynchronizer StateSynchronizer => this.stateSynchronizerProvider.ServiceClient;

        public NewUserServiceLocalMode(IServiceClientProvider<IStateSynchronizer> stateSynchronizer)
        {
            this.stateSynchronizerProvider = stateSynchronizer ?? throw new ArgumentNullException(nameof(stateSynchronizer));
        }

        public async Task<Guid> CreateNewUserAsync(UserStepResult userStepResult, UserRole userRole, int groupId)
        {
            // Every change below is applied to this snapshot and persisted in a single SaveAsync
            // at the end.
            var system = await this.StateSynchronizer.LoadAsync().ConfigureAwait(false);

            var user = new User(Guid.NewGuid())
            {
                Name = userStepResult.Name,
                AdditionalInfo = userStepResult.AdditionalInfo,
                Role = userRole,
            };
            // add invited client to user for fitting dummy upgrade
            if (userRole != UserRole.None)
            {
                // The device type is stored as the enum's name string, not its numeric value.
                user.MobileClients.Add(new MobileClient(Guid.NewGuid()) { DeviceName = Translations.Invited, DeviceType = DeviceType.Unknown.ToString() });
            }

            system.Users.Add(user);

            // create Navigator Finger access property
            system.AccessProperties.Add(new Core.LocalMode.DataModel.AccessProperty(Guid.NewGuid(), user.Id, AccessPropertyTypeEnum.NavigatorFinger));
            // Must run after the access property is added, because it finds that property by user
            // id and type.
            AssignFirstFunction(system, user);
            await this.StateSynchronizer.SaveAsync(system).ConfigureAwait(false);
            return user.Id;
        }

        private static void AssignFirstFunction(LocalModeSystem localModeSystem, User user)
        {
            // Assigns only for System users and only when the system has exactly one function;
            // with zero or several functions nothing is linked.
            if (user.Role == UserRole.System && localModeSystem.Functions != null && localModeSystem.Functions.Count == 1)
            {
                var firstFunction = localModeSystem.Functions.First();
                // SingleOrDefault throws if the user has more than one NavigatorFinger property.
                var fingerAp = localModeSystem.AccessProperties.SingleOrDefault(ap => ap.UserId == user.Id && ap.Type == AccessPropertyTypeEnum.NavigatorFinger);
                if (fingerAp != null)
                {
                    // The set is copied to a list, extended and turned back into a set, so adding
                    // an id that is already assigned still leaves one entry.
                    var apFunctions = fingerAp.AssignedFunctions.ToList();
                    apFunctions.Add(firstFunction.Id);
                    fingerAp.AssignedFunctions = apFunctions.ToHashSet();
                }
            }
        }

        public async Task UpdateUserPermissionsAsync(Guid userId, UserSystemPermissionDTO permissions)
        {
            var system = await this.StateSynchronizer.LoadAsync().ConfigureAwait(false);
            var user = system.Users.Find(userId);
            user.InvitationToken = null;
            // Adds a placeholder client when the user has none, or whenever the new role is not
            // User; for example, a User with one client who becomes System ends up with two
            // clients.
            if (user.MobileClients.Count == 0 || permissions.UserRole != UserRole.User)
            {
                user.MobileClients.Add(new MobileClient(Guid.NewGuid()) { DeviceName = Translations.Invited, DeviceType = DeviceType.Unknown.ToString() });
            }
            if (user.MobileClients.Count == 0 && permissions.UserRole != UserRole.User)
            {
                AssignFirstFunction(system, user);
            }
            // The new role is stored before the assignment below, so its System-role check sees
            // the updated role.
            user.Role = permissions.UserRole;

            AssignFirstFunction(system, user);
            await this.StateSynchronizer.SaveAsync(system).ConfigureAwait(false);
        }
    }
}
