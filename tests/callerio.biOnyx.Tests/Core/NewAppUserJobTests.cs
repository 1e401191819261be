using System;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.LocalMode;
using callerio.biOnyx.Mobile.Core.LocalMode.DataModel;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Views.Users.NewUser.Services;
using callerio.biOnyx.Mobile.Views.Users.NewUser.Wizard;
using callerio.biOnyx.Tests.Cloud;
using callerio.biOnyx.Tests.Device;
using FingerprintDevice;
using Microsoft.Extensions.Logging.Abstractions;
using Shiny.BluetoothLE.Radio;
using Xamarin.Essentials.Implementation;
using Xunit;

namespace callerio.biOnyx.Tests.Core
{
    /// <summary>
    /// A user made in the local-mode new-user wizard with Bluetooth opening switched on.
    /// </summary>
    public sealed class NewAppUserJobTests
    {
        /// <summary>
        /// Anna adds Greta with app access; Greta's first invitation code is taken on a phone.
        /// </summary>
        [Fact]
        public async Task TheInvitationOfANewAppUserIsTaken()
        {
            var radio = new BleRadio();
            using var device = FingerprintDeviceStandIn.PlugIn(radio);
            DeviceConnection connection = FingerprintDeviceLinkTests.ConnectionTo(radio, device);
            await connection.ConnectForOnboardingAsync();
            var preferences = new CloudJobTests.PreferencesInMemory();
            var appState = new AppStateService(preferences) { CurrentDeviceConnection = connection };
            var synchronizer = new StateSynchronizerLocalMode(appState, new CloudJobTests.SecureStorageInMemory(), preferences, new DeviceInfoImplementation(), NullLogger<StateSynchronizerLocalMode>.Instance);
            var provided = new Provided<IStateSynchronizer>(synchronizer);
            var tokens = new TokenManager(appState, new DeviceInfoImplementation(), provided);
            await synchronizer.InitializeAsync("Anna", null, default);

            var role = new NewUserWizard().UserRightsToUserRole(allowBluetoothOpening: true, allowDevicesPersons: false);
            Guid gretasId = await new NewUserServiceLocalMode(provided).CreateNewUserAsync(new UserStepResult("Greta", null, null), role, 0);
            await tokens.ExchangeInvitationTokenAsync(await tokens.CreateInvitationTokenAsync(gretasId, default), default);

            Assert.NotNull(Assert.Single((await synchronizer.LoadFromCacheAsync()).Users.Find(gretasId).MobileClients).AccessToken);
        }

        private sealed class Provided<T> : IServiceClientProvider<T>
        {
            public Provided(T client) => ServiceClient = client;

            public T ServiceClient { get; }
        }
    }
}
