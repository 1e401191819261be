/*
 * Drives the device settings screens of the started app through its shared Prism container,
 * running view and view model work on the UI thread through app.OnMainThread. The tests cover the
 * name binding, where the replacement wizard navigates, and a stream read that waits past its
 * timeout. Two end-to-end runs answer dialogs by polling a PageText render of the screen and
 * tapping. One is delete-and-reset against a local CloudApiServer with a plugged-in device; the
 * other is the reset page of a system that has no devices.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using callerio.biOnyx.Device.DeviceCommunication;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode;
using callerio.biOnyx.Device.DeviceCommunication.SerialProtocol;
using callerio.biOnyx.Device.DeviceCommunication.Streams;
using callerio.biOnyx.Host;
using callerio.biOnyx.Mobile.Controls.ListItems;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Authentication;
using callerio.biOnyx.Mobile.Core.Environment;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Security.SystemKey;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.Function;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Views.Device.Details;
using callerio.biOnyx.Mobile.Views.Device.Edit;
using callerio.biOnyx.Mobile.Views.Migration;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Tests.Cloud;
using callerio.biOnyx.Tests.Start;
using CloudApi;
using FingerprintDevice;
using Newtonsoft.Json.Linq;
using Prism.Ioc;
using Prism.Navigation;
using Shiny.BluetoothLE.Radio;
using Xamarin.Forms;
using XF.Material.Forms.UI;
using Xunit;
using static callerio.biOnyx.Tests.Start.StartedApp;

namespace callerio.biOnyx.Tests.Mobile
{
    /// <summary>
    /// The collection keeps these tests from running in parallel with other classes in it; they
    /// share the static ContainerLocator.Container and the app's screen.
    /// </summary>
    [Collection(nameof(StartedApp))]
    public class DeviceSettingsJobTests : IClassFixture<StartedApp>
    {
        readonly StartedApp app;

        public DeviceSettingsJobTests(StartedApp app) => this.app = app;

        /// <summary>A name typed into the device name field of EditDevicePage reaches the view model that saves it.</summary>
        [Fact]
        public void NameTypedOnEditDevicePageReachesTheViewModel()
        {
            // Forms views and view models are built and changed on the UI thread, and the lambda's
            // result is handed back to the test.
            var deviceName = app.OnMainThread(() =>
            {
                var viewModel = ContainerLocator.Container.Resolve<EditDevicePageViewModel>();
                viewModel.DeviceName = "Front door";
                // The ListItemView renders DeviceItem, so the single MaterialTextField it holds is
                // the one tied to DeviceName. Single fails if the item yields more or no text
                // fields.
                var view = new ListItemView { ListItems = new[] { viewModel.DeviceItem } };
                var field = Descendants(view).OfType<MaterialTextField>().Single();
                // Setting Entry.Text acts like typing. If the change didn't flow back to the view
                // model, DeviceName would still read "Front door".
                field.Entry.Text = "Garden gate";
                return viewModel.DeviceName;
            });
            Assert.Equal("Garden gate", deviceName);
        }

        /// <summary>A replacement started after a Wi-Fi change left by Back searches the device to replace, not the one of the Wi-Fi change.</summary>
        [Fact]
        public void ReplacementAfterAnAbandonedWifiChangeSearchesForOnboarding()
        {
            var url = app.OnMainThread(() =>
            {
                var wizard = ContainerLocator.Container.Resolve<IOnboardingWizard>();
                // The flag is left set as an abandoned Wi-Fi change would leave it; the
                // replacement must still navigate to the onboarding search.
                wizard.StateService.ChangeWifiViaBleMode = true;
                return wizard.StartDeviceReplacement("Front door", "4500200125260001", new DeviceInformationDTO { Type = DeviceTypeEnum.DE }).NavigationUrl;
            });
            Assert.Equal("SearchDeviceForOnboardingPage", url);
        }

        /// <summary>A link that stays idle past the read timeout still delivers what arrives afterwards.</summary>
        [Fact]
        public async Task IdleLinkStillReadsAfterTheReadTimeout()
        {
            var link = new IdleLink();
            // A 50 ms timeout against data that comes only after 300 ms, so the read has to
            // outlive six timeout periods.
            using var stream = new StreamFromIStreamInferface(link) { ReadTimeout = 50 };
            var buffer = new byte[4];
            // Started but not awaited, so the read is pending during the delay.
            var read = stream.ReadAsync(buffer, 0, buffer.Length);
            await Task.Delay(300);
            // Receive raises DataReceivedHandler, the only way IdleLink ever produces data.
            link.Receive(new byte[] { 1, 2, 3 });
            // Three bytes fit the four-byte buffer, so 3 is expected. WaitAsync caps the wait at 5
            // s, so a read that died at its timeout fails instead of hanging.
            Assert.Equal(3, await read.WaitAsync(TimeSpan.FromSeconds(5)));
        }

        /// <summary>
        /// The function list read before a controller's "Delete and reset device" names none of its functions right
        /// after it (the owner signed in on the cloud stand-in, the controller online over its link with the system's key).
        /// </summary>
        [Fact]
        public async Task FunctionListRightAfterDeleteAndResetHasNoFunctionOfTheDevice()
        {
            // The app's ApplicationApiBackendUri is pointed at the CloudApiServer started on this
            // address, so every service client below talks to it.
            var backend = CloudJobTests.FreeBackend();
            await using var server = CloudApiServer.Create(backend.ToString());
            await server.StartAsync();
            var container = ContainerLocator.Container;
            container.Resolve<DataAccessConfiguration>().ApplicationApiBackendUri = backend;
            var authentication = container.Resolve<IAuthenticationService>();
            var appState = container.Resolve<IAppStateService>();
            // The sign-in is fed an account address through Console.In. The original reader is
            // saved and put back right after, so later reads of standard input are unaffected.
            TextReader input = Console.In;
            Console.SetIn(new StringReader("anna@example.org" + Environment.NewLine));
            Assert.Equal(AuthenticationResultEnum.Success, await authentication.SignInAsync());
            Console.SetIn(input);
            // The active user, onboarding mode and current system are set here because the
            // "current system" calls below depend on CurrentSystemId.
            appState.SetActiveUser(authentication.GetUserContext().UserObjectId.Value);
            appState.OnboardingMode = OnboardingMode.BionyxMode;
            appState.CurrentSystemId = (await container.Resolve<IServiceClientProvider<IUserServiceClient>>().ServiceClient.OnboardUserAsync("de")).OwnSystemId;
            // Creates one controller with a default function. The Single check below proves a
            // function existed before the reset, so the final Empty check is not met trivially.
            Assert.True(await container.Resolve<IServiceClientProvider<IDeviceServiceClient>>().ServiceClient.CreateCombinationDeviceAsync(new CreateCombinationDeviceDTO
            {
                OwningChallenge = "challenge",
                DefaultFunctionName = "Door",
                CreateDeviceDTOs = { new CreateDeviceDTO { SerialNumber = "4500200125260001", Name = "Front door", DeviceType = DeviceTypeEnum.DLineController, NumOfRelays = 2, FirmwareAppApiVersion = 11 } },
            }));
            var functions = container.Resolve<IServiceClientProvider<IFunctionServiceClient>>().ServiceClient;
            Assert.Single(await functions.GetFunctionOverviewForCurrentSystemAsync());

            // The system's key, kept by the phone and set on the controller, which is on Wi-Fi.
            var systemKey = new SysKey { Keys = { new SysKeyDetail(0, Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)), "2100-01-01T00:00:00.000") } };
            // The same serialized key goes into the phone's secure storage under "SysKey" plus the
            // system id and into the device state below, so phone and controller share it.
            await container.Resolve<ISecureStorageService>().SetAsync("SysKey" + appState.CurrentSystemId, System.Text.Json.JsonSerializer.Serialize(systemKey));
            // The device is given the server's URL, so its own cloud calls reach the same backend
            // as the phone's.
            using var device = FingerprintDeviceStandIn.PlugIn(new BleRadio(), new FingerprintDeviceOptions { CloudUri = new Uri(server.Urls.First()) });
            // The device runs concurrently, so its state is changed under its Gate lock.
            lock (device.State.Gate)
            {
                device.State.IsOnboarded = true;
                device.State.SystemKeyDocument = JToken.FromObject(systemKey);
                device.State.WifiConnected = true;
            }

            // The phone's screen, on which the confirmation and the success message are answered with their first button.
            var screen = app.OnMainThread(() => new PageText());
            // The view model is loaded with the controller's serial as SelectedDeviceId, the
            // device the reset acts on.
            var viewModel = app.OnMainThread(() => container.Resolve<DeviceDetailPageViewModel>());
            await app.OnMainThread(() => viewModel.InitializeAsync(new NavigationParameters { { "SelectedDeviceId", "4500200125260001" } }));
            // The private method is started by reflection and not awaited, because it stops at
            // dialogs that the loop below answers.
            var reset = app.OnMainThread(() => (Task)typeof(DeviceDetailPageViewModel).GetMethod("ResetAndDeleteDeviceAsync", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(viewModel, null));
            // The confirmation and the success message are awaited in order. Each is polled up to
            // 100 times, 100 ms apart (about 10 s), then its first button is tapped.
            foreach (var dialog in new[] { Translations.DeleteAndResetDeviceConfirmationText, Translations.DeleteAndResetDeviceSuccess })
            {
                for (var tries = 0; !app.OnMainThread(() => screen.Render()).Contains(dialog) && tries < 100; tries++)
                {
                    await Task.Delay(100);
                }
                app.OnMainThread(() => screen.Execute("tap 1"));
            }
            // The reset must finish within 30 s once both dialogs are answered.
            await reset.WaitAsync(TimeSpan.FromSeconds(30));

            // Exactly one factory reset reached the device.
            Assert.Equal(1, device.State.FactoryResets);
            Assert.Empty(await functions.GetFunctionOverviewForCurrentSystemAsync());
            // Signing out keeps later tests in the collection from starting signed in.
            await authentication.SignOutAsync();
        }

        /// <summary>
        /// A link that never produces data on its own: sends always succeed, and data arrives only
        /// when the test calls Receive.
        /// </summary>
        sealed class IdleLink : IStreamInterface
        {
            public event EventHandler<DataReceivedEventArgs> DataReceivedHandler;

            public void Receive(byte[] payload) => DataReceivedHandler?.Invoke(this, new DataReceivedEventArgs { Payload = payload });

            public bool SendData(byte[] data) => true;

            public Task<bool> SendDataAsync(byte[] data, CancellationToken token = default) => Task.FromResult(true);

            public Task ConnectAsync() => Task.CompletedTask;

            public void CleanUp()
            {
            }

            public void Dispose()
            {
            }
        }

        /// <summary>The device reset of the move to the cloud tells the user when the system has no device to reset.</summary>
        [Fact]
        public async Task ResetPageOfASystemWithoutDevicesShowsAnError()
        {
            // The PageText is created before navigation so it can show the dialog that follows.
            var screen = app.OnMainThread(() => new PageText());
            // The lambda returns 0 only so that OnMainThread has a value to hand back.
            app.OnMainThread(() =>
            {
                // Empty navigation parameters; with no device in the system the page is expected
                // to show the data access error.
                ContainerLocator.Container.Resolve<ResetDevicePageViewModel>().OnNavigatedTo(new NavigationParameters());
                return 0;
            });
            // Polls up to 100 times, 100 ms apart, for the error text to appear.
            for (var tries = 0; !app.OnMainThread(() => screen.Render()).Contains(Translations.DataAccessErrorMessage) && tries < 100; tries++)
            {
                await Task.Delay(100);
            }
            Assert.Contains(Translations.DataAccessErrorMessage, app.OnMainThread(() => screen.Render()));
            // Tapping the first button closes the dialog so it is not left on screen for the next
            // test.
            app.OnMainThread(() => screen.Execute("tap 1"));
        }
    }
}
