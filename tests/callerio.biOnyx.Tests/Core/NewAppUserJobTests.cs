using System;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.LocalMode.DataModel;
using callerio.biOnyx.Mobile.Views.Users.NewUser.Services;
using callerio.biOnyx.Mobile.Views.Users.NewUser.Wizard;
using callerio.biOnyx.Tests.Device;
using FingerprintDevice;
using Shiny.BluetoothLE.Radio;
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
            var phone = await OneDeviceJobTests.PhoneAsync(radio, device);
            await phone.Synchronizer.InitializeAsync("Anna", null, default);

            var role = new NewUserWizard().UserRightsToUserRole(allowBluetoothOpening: true, allowDevicesPersons: false);
            Guid gretasId = await phone.Users.CreateNewUserAsync(new UserStepResult("Greta", null, null), role, 0);
            await phone.Tokens.ExchangeInvitationTokenAsync(await phone.Tokens.CreateInvitationTokenAsync(gretasId, default), default);

            Assert.NotNull(Assert.Single((await phone.Synchronizer.LoadFromCacheAsync()).Users.Find(gretasId).MobileClients).AccessToken);
        }
    }
}
