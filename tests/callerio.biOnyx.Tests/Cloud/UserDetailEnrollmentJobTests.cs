using System.Reflection;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Authentication;
using callerio.biOnyx.Mobile.Core.Caching;
using callerio.biOnyx.Mobile.Core.LocalMode;
using callerio.biOnyx.Mobile.Core.Restore;
using callerio.biOnyx.Mobile.Core.Security.SystemKey;
using callerio.biOnyx.Mobile.Core.Services.AccessPoint;
using callerio.biOnyx.Mobile.Core.Services.AccessProperty;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.DeviceRules;
using callerio.biOnyx.Mobile.Core.Services.System;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.FormsServices.Security;
using callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.Wizard;
using callerio.biOnyx.Mobile.Views.Users.UserDetail;
using callerio.biOnyx.Tests.Core;
using Microsoft.Extensions.Logging.Abstractions;
using Prism.Navigation;
using Xunit;

namespace callerio.biOnyx.Tests.Cloud
{
    public sealed partial class PermissionAndWifiJobTests
    {
        [Fact]
        public async Task InvitedUserMayAddAFingerprintOnTheirOwnUserDetailPage()
        {
            var (ida, idaState) = await PhoneAsync("ida@example.org");
            var (max, maxState) = await InvitedUserAsync(ida, idaState);
            // The phone holds the key of the system it joined, as the acceptance stores it.
            var storage = new CloudJobTests.SecureStorageInMemory();
            var keys = new SystemKeyHandlingService(storage, Nothing<IBackupKeyHandlingService>(), maxState, new GetSystemKeyOnDeviceService(storage), NullLogger<SystemKeyHandlingService>.Instance);
            await keys.SaveSysKeyToStorageAndCloudAsync(new SysKey(), idaState.CurrentSystemId.Value);
            var users = Users(max, maxState);
            var baseServices = DispatchProxy.Create<IBaseServices, StateOf>();
            ((StateOf)(object)baseServices).State = maxState;
            var page = new UserDetailPageViewModel(new LocalModeJobTests.Provided<IUserServiceClient>(users), Nothing<IAuthenticationService>(), maxState, Nothing<IUserInteractionService>(),
                Nothing<IServiceClientProvider<IAccessPointServiceClient>>(), baseServices, Nothing<IServiceClientProvider<IEnrollAccessPropertyWizard>>(),
                new LocalModeJobTests.Provided<ISystemServiceClient>(new SystemServiceClientBionyxMode(max, maxState, new CachingService(new MemoryCache(), maxState))),
                new LocalModeJobTests.Provided<IAccessPropertyServiceClient>(new AccessPropertyServiceClientBionyxMode(max, maxState, users, new CachingService(new MemoryCache(), maxState), NullLogger<AccessPropertyServiceClientBionyxMode>.Instance)),
                Nothing<IServiceClientProvider<IDeviceServiceClient>>(), Nothing<IServiceClientProvider<IDeviceRulesServiceClient>>(), Nothing<IServiceClientProvider<IStateSynchronizer>>(),
                NullLogger<UserDetailPageViewModel>.Instance, keys);

            await page.InitializeAsync(new NavigationParameters { { "SelectedUserId", (await users.GetCurrentUserAsync()).UserId } });

            Assert.True(page.CanAddNewFingerprint);
        }
    }
}
