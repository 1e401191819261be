using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.IssueToken;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.LocalMode;
using callerio.biOnyx.Mobile.Core.LocalMode.DataModel;
using callerio.biOnyx.Mobile.Core.Services.AccessProperty;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Views.Users.NewUser.Services;
using callerio.biOnyx.Mobile.Views.Users.NewUser.Wizard;
using callerio.biOnyx.Shared.Models.DTO.User;
using callerio.biOnyx.Tests.Cloud;
using callerio.biOnyx.Tests.Core;
using FingerprintDevice;
using Microsoft.Extensions.Logging.Abstractions;
using Shiny.BluetoothLE.Radio;
using Xamarin.Essentials.Implementation;
using Xunit;

namespace callerio.biOnyx.Tests.Device
{
    /// <summary>
    /// The local-mode device as its phones and administrators find it: one device for two phones
    /// running at once on its state file, each unit with its own firmware, invitation codes from an
    /// administrator the owner invited.
    /// </summary>
    public sealed class OneDeviceJobTests
    {
        /// <summary>
        /// Anna invites Paul on her phone; Paul's phone, running at the same time on the same
        /// device, takes the invitation and finds himself in the system.
        /// </summary>
        [Fact]
        public async Task AnInvitationMadeOnOnePhoneIsTakenOnAnotherRunningOnTheSameDevice()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var annasRadio = new BleRadio();
            var paulsRadio = new BleRadio();
            using var device = FingerprintDeviceStandIn.PlugIn(annasRadio, new FingerprintDeviceOptions { StateFile = file });
            using var sameDevice = FingerprintDeviceStandIn.PlugIn(paulsRadio, new FingerprintDeviceOptions { StateFile = file });
            var anna = await PhoneAsync(annasRadio, device);
            var paul = await PhoneAsync(paulsRadio, sameDevice);

            await anna.Synchronizer.InitializeAsync("Anna", null, default);
            Guid paulsId = await anna.Users.CreateNewUserAsync(new UserStepResult("Paul", null, null), UserRole.Administrator, 0);
            await paul.Tokens.ExchangeInvitationTokenAsync(await anna.Tokens.CreateInvitationTokenAsync(paulsId, default), default);
            File.Delete(file);

            Assert.Equal(new[] { "Anna", "Paul" }, (await paul.Synchronizer.LoadFromCacheAsync()).Users.Select(u => u.Name));
        }

        /// <summary>
        /// The fingerprint unit, updated apart from its controller, answers its own version on its
        /// own link.
        /// </summary>
        [Fact]
        public async Task TheFingerprintUnitAnswersItsOwnFirmwareVersion()
        {
            var radio = new BleRadio();
            using var device = FingerprintDeviceStandIn.PlugIn(radio);
            device.State.FingerprintUnitSoftwareVersion = "3.12.1";
            var phone = await PhoneAsync(radio, device);

            Assert.Equal("3.12.1", await phone.Connection.SecondaryDeviceDeviceConnection.JsonRpcClient.GetSwVersionAsync());
        }

        /// <summary>
        /// Paul, invited as administrator, makes an invitation code for Greta with his own token.
        /// </summary>
        [Fact]
        public async Task AnInvitedAdministratorMakesAnInvitationCode()
        {
            var radio = new BleRadio();
            using var device = FingerprintDeviceStandIn.PlugIn(radio);
            var phone = await PhoneAsync(radio, device);
            await phone.Synchronizer.InitializeAsync("Anna", null, default);
            Guid paulsId = await phone.Users.CreateNewUserAsync(new UserStepResult("Paul", null, null), UserRole.Administrator, 0);
            await phone.Tokens.ExchangeInvitationTokenAsync(await phone.Tokens.CreateInvitationTokenAsync(paulsId, default), default);

            Guid gretasId = await phone.Users.CreateNewUserAsync(new UserStepResult("Greta", null, null), UserRole.UserWithAppFunctions, 0);
            Token invitation = await phone.Tokens.CreateInvitationTokenAsync(gretasId, default);

            Assert.Equal(new[] { IssueScope.UseAppFunction }, invitation.GetScopes());
        }

        /// <summary>
        /// Anna saves Paul's administrator rights twice; Paul keeps the one invited phone he was
        /// added with.
        /// </summary>
        [Fact]
        public async Task RightsSavedAgainKeepTheOneInvitedPhone()
        {
            var radio = new BleRadio();
            using var device = FingerprintDeviceStandIn.PlugIn(radio);
            var phone = await PhoneAsync(radio, device);
            await phone.Synchronizer.InitializeAsync("Anna", null, default);
            Guid paulsId = await phone.Users.CreateNewUserAsync(new UserStepResult("Paul", null, null), UserRole.Administrator, 0);
            var appState = new AppStateService(new CloudJobTests.PreferencesInMemory());
            var provided = new LocalModeJobTests.Provided<IStateSynchronizer>(phone.Synchronizer);
            var users = new UserServiceClientLocalMode(provided, new AccessPropertyServiceClientLocalMode(provided, appState), appState);

            await users.UpdateUserPermissionsForCurrentSystemAsync(paulsId, Guid.Empty, new UserSystemPermissionDTO { UserRole = UserRole.Administrator });
            await users.UpdateUserPermissionsForCurrentSystemAsync(paulsId, Guid.Empty, new UserSystemPermissionDTO { UserRole = UserRole.Administrator });

            Assert.Single((await phone.Synchronizer.LoadAsync(true)).Users.Single(u => u.Id == paulsId).MobileClients);
        }

        /// <summary>
        /// A phone connected to the device in local mode, with its own storage.
        /// </summary>
        internal static async Task<(DeviceConnection Connection, StateSynchronizerLocalMode Synchronizer, TokenManager Tokens, NewUserServiceLocalMode Users)> PhoneAsync(BleRadio radio, FingerprintDeviceStandIn device)
        {
            DeviceConnection connection = FingerprintDeviceLinkTests.ConnectionTo(radio, device);
            await connection.ConnectForOnboardingAsync();
            var preferences = new CloudJobTests.PreferencesInMemory();
            var appState = new AppStateService(preferences) { CurrentDeviceConnection = connection };
            var synchronizer = new StateSynchronizerLocalMode(appState, new CloudJobTests.SecureStorageInMemory(), preferences, new DeviceInfoImplementation(), NullLogger<StateSynchronizerLocalMode>.Instance);
            var provided = new LocalModeJobTests.Provided<IStateSynchronizer>(synchronizer);
            return (connection, synchronizer, new TokenManager(appState, new DeviceInfoImplementation(), provided), new NewUserServiceLocalMode(provided));
        }
    }
}
