/*
 * Checks that an administrator who deletes her account and her own system also drops out of a
 * system she joined by invitation. Max onboards and invites Erika as administrator of his system,
 * Erika onboards, accepts and deletes herself, and Max, signed in again, reads his system's user
 * list. The test runs in the CloudJobTests fixture and uses its appState, authentication,
 * dataAccess and sign-in helpers, so each step acts for whoever signed in last.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.Caching;
using callerio.biOnyx.Mobile.Core.DataAccess;
using callerio.biOnyx.Mobile.Core.Environment;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.Invitation;
using callerio.biOnyx.Mobile.Core.Services.System;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Shared.Models.DTO.Invitation;
using callerio.biOnyx.Shared.Models.DTO.User;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace callerio.biOnyx.Tests.Cloud
{
    public sealed partial class CloudJobTests
    {
        /// <summary>Erika, administrator in Max's system too, deletes her account and her system; Max's user list no longer holds her.</summary>
        [Fact]
        public async Task DeletedAccountIsNoLongerAUserOfTheSystemsItJoined()
        {
            var users = new UserServiceClientBionyxMode(dataAccess, authentication, new CachingService(new MemoryCache(), appState), NullLogger<UserServiceClientBionyxMode>.Instance, new DataAccessConfiguration(), appState);
            var invitations = new InvitationServiceClientBionyxMode(dataAccess, appState, Unused<IServiceClientProvider<IDeviceServiceClient>>(), Unused<IServiceClientProvider<ISystemServiceClient>>());
            await OnboardUserAsync("max@example.org");
            Guid maxSystem = appState.CurrentSystemId.Value;
            await invitations.SendInvitationSecureAsync(new InviteUserDTO("erika@example.org", UserRole.Administrator, maxSystem));
            // Signing out lets the next OnboardUserAsync sign in and onboard a second user on the
            // same fixture.
            await authentication.SignOutAsync();

            await OnboardUserAsync("erika@example.org");
            UserDTO erika = await users.GetCurrentUserAsync();
            // Single expects exactly one pending invitation for Erika: the one Max sent.
            await invitations.AcceptInvitationAsync((await invitations.GetAllPendingInvitationsForUserAsync()).Single().Id, "en", null);
            // OwnSystemId is Erika's own system from her onboarding, not Max's system, which she
            // only joined.
            await users.FullyDeleteSystemAdministratorAndSystemAsync(new DeleteSysAdminAndSystemDto { SysAdminUid = erika.UserId, SystemId = erika.OwnSystemId.Value, SysAdminEmail = erika.Email });
            await authentication.SignOutAsync();

            await SignUpSignInAsync("max@example.org");
            // Max is only signed in, not onboarded again, so the active user and his system are
            // set by hand; appState still holds Erika's own system at this point.
            appState.SetActiveUser(authentication.GetUserContext().UserObjectId.Value);
            appState.CurrentSystemId = maxSystem;
            Assert.DoesNotContain(erika.UserId, (await users.GetUserOverviewForCurrentSystemAsync()).Select(u => u.UserId));
        }
    }
}
