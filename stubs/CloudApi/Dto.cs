// Part of the cloud API stand-in: the stored records in the DTO shapes of the shared models.
using System;
using System.Collections.Generic;
using System.Linq;
using callerio.biOnyx.Shared.Models.DTO.User;

namespace CloudApi
{
    public static class Dto
    {
        /// <summary>
        /// Every permission there is; an administrator's role holds them all.
        /// </summary>
        public static List<UserPermissionDTO> AllPermissions()
        {
            return (from PermissionGroupEnum g in Enum.GetValues(typeof(PermissionGroupEnum))
                    where g != PermissionGroupEnum.Unknown
                    from PermissionTypeEnum t in Enum.GetValues(typeof(PermissionTypeEnum))
                    where t != PermissionTypeEnum.Unknown
                    select new UserPermissionDTO(g, t)).ToList();
        }

        /// <summary>
        /// The groups whose permissions are chosen for each member (those the app offers);
        /// an administrator's role holds every permission of the other groups as well.
        /// </summary>
        private static readonly PermissionGroupEnum[] ChosenGroups = { PermissionGroupEnum.Callerio, PermissionGroupEnum.Maintenance, PermissionGroupEnum.Safety };

        public static List<UserPermissionDTO> Permissions(UserRole role, IEnumerable<UserPermissionDTO> chosen)
        {
            var ofRole = AllPermissions().Where(p => IsAdministrator(role) && !ChosenGroups.Contains(p.Group));
            return (chosen ?? Enumerable.Empty<UserPermissionDTO>()).Concat(ofRole).Distinct().ToList();
        }

        public static bool IsAdministrator(UserRole role) => role == UserRole.Administrator || role == UserRole.SystemAdministrator;

        /// <summary>
        /// The user with the roles of every system the user belongs to, or, for a user asked of in
        /// a system, with that system's role alone.
        /// </summary>
        public static UserDTO User(CloudStore store, UserAccount user, CloudSystem system = null)
        {
            if (user == null)
            {
                return null;
            }

            var memberships = store.Systems.Values
                .Where(s => s.Members.ContainsKey(user.UserId) && (system == null || s == system))
                .Select(s => (System: s, Member: s.Members[user.UserId]))
                .ToList();
            var inSystem = memberships.FirstOrDefault(m => m.System.SystemId == (system?.SystemId ?? user.OwnSystemId));

            return new UserDTO
            {
                UserId = user.UserId,
                UserObjectId = user.ObjectId,
                DisplayName = user.DisplayName,
                Email = user.Email,
                OwnSystemId = user.OwnSystemId,
                SystemRoles = memberships.Select(m => new SystemRoleDTO
                {
                    SystemId = m.System.SystemId,
                    UserRole = m.Member.Role,
                    Permissions = m.Member.Permissions.ToList(),
                }).ToList(),
                Group = inSystem.Member?.GroupId is int groupId ? Group(inSystem.System, groupId) : null,
                AdditionalInfo = user.AdditionalInfo,
                TelemetryConsent = user.TelemetryConsent,
                PendingConfirmation = user.PendingConfirmation,
                IsDisabled = inSystem.Member?.IsDisabled ?? false,
                PushNotificationSettings = user.PushNotificationSettings,
                IsAlexaSkillEnabled = user.IsAlexaSkillEnabled,
                IsAccessLogEnabled = user.IsAccessLogEnabled,
            };
        }

        public static UserSystemDTO UserSystem(CloudStore store, CloudSystem system, Membership member)
        {
            store.Users.TryGetValue(system.OwnerUserId, out UserAccount owner);
            return new UserSystemDTO
            {
                Locations = system.Location == null ? new List<callerio.biOnyx.Shared.Models.DTO.Location.LocationDTO>() : new List<callerio.biOnyx.Shared.Models.DTO.Location.LocationDTO> { system.Location },
                SystemId = system.SystemId,
                UserRole = member.Role,
                Owner = new ShortUserInfoDTO { Id = system.OwnerUserId, Name = owner?.DisplayName },
                Created = system.Created,
                Started = system.Started,
                Expires = system.Expires,
                Onboarded = system.IsOnboarded,
            };
        }

        public static IEnumerable<UserSystemDTO> UserSystems(CloudStore store, UserAccount user)
        {
            return store.Systems.Values
                .Where(s => s.Members.ContainsKey(user.UserId))
                .OrderBy(s => s.Created)
                .Select(s => UserSystem(store, s, s.Members[user.UserId]))
                .ToList();
        }

        public static List<UserOverviewDTO> UserOverview(CloudStore store, CloudSystem system)
        {
            var overview = system.Members.Values
                .Select(m =>
                {
                    store.Users.TryGetValue(m.UserId, out UserAccount user);
                    return new UserOverviewDTO
                    {
                        UserId = m.UserId,
                        UserObjectId = user?.ObjectId,
                        Name = user?.DisplayName,
                        UserRole = m.Role,
                        GroupId = m.GroupId,
                        GroupName = m.GroupId is int groupId ? Group(system, groupId)?.Name : null,
                        IsDisabled = m.IsDisabled,
                        IsTimeScheduleAssigned = system.TimeScheduleUserIds.Contains(m.UserId),
                        NumberOfTimeWindows = system.TimeScheduleUserIds.Contains(m.UserId) ? system.TimeWindows.Count : 0,
                    };
                })
                .ToList();

            overview.AddRange(store.Invitations
                .Where(i => i.SystemId == system.SystemId && i.Status == callerio.biOnyx.Shared.Models.DTO.Invitation.InvitationStatusEnum.Created)
                .Select(i => new UserOverviewDTO
                {
                    // Not a member yet: the app marks an invitee by an empty user id.
                    UserId = Guid.Empty,
                    Name = i.InvitedEmail,
                    UserRole = i.InvitedUserRole,
                    IsInvited = true,
                    InvitationId = i.Id,
                }));

            return overview.OrderBy(o => o.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
        }

        public static callerio.biOnyx.Shared.Models.DTO.Group.GroupOverviewDTO Group(CloudSystem system, int groupId)
        {
            return system.Groups.TryGetValue(groupId, out var group) ? group : null;
        }
    }
}
