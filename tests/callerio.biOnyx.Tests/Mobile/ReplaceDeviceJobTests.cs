/*
 * Tests device replacement: once against a local CloudApiServer, where CreateDevicesAsync must
 * move the function to the new controller, and once against proxies, where
 * ApplyPostReplacementActionAsync must send the signaling brightness. ReplacedReader serves as
 * both proxies, answering device details and recording the signaling settings it is sent. Signed
 * gives the app an HttpClient that carries the owner's token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading.Tasks;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Environment;
using callerio.biOnyx.Mobile.Core.HttpClientProvider;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.DeviceRules;
using callerio.biOnyx.Mobile.Core.Services.EncryptedCommands;
using callerio.biOnyx.Mobile.Core.Services.Function;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.SessionStorage;
using callerio.biOnyx.Mobile.FormsServices.DeviceDelete;
using callerio.biOnyx.Mobile.FormsServices.DeviceReplacement;
using callerio.biOnyx.Mobile.Views.Onboarding.ConnectToNetwork;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.Device;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Tests.Cloud;
using callerio.biOnyx.Tests.Core;
using callerio.biOnyx.Tests.Device;
using callerio.biOnyx.Tests.Start;
using CloudApi;
using FingerprintDevice;
using Microsoft.Extensions.Logging.Abstractions;
using Prism.Ioc;
using Shiny.BluetoothLE.Radio;
using Xunit;

namespace callerio.biOnyx.Tests.Mobile
{
    [Collection(nameof(StartedApp))]
    public class ReplaceDeviceJobTests : IClassFixture<StartedApp>
    {
        readonly StartedApp app;

        public ReplaceDeviceJobTests(StartedApp app) => this.app = app;

        /// <summary>
        /// The function list read before a replacement names the new controller right after it, as the function
        /// runs there (the cloud stand-in on a free port, its caller the owner's unsigned token).
        /// </summary>
        [Fact]
        public async Task FunctionListRightAfterAReplacementNamesTheNewController()
        {
            var backend = CloudJobTests.FreeBackend();
            await using var server = CloudApiServer.Create(backend.ToString());
            await server.StartAsync();
            var container = ContainerLocator.Container;
            container.Resolve<DataAccessConfiguration>().ApplicationApiBackendUri = backend;
            ((IContainerRegistry)ContainerLocator.Current).RegisterInstance<IHttpClientProvider>(new Signed(WebhookJobTests.UnsignedToken(Guid.NewGuid(), "anna@example.org", "Anna")));
            // The HTTP client provider registered just above sends the owner's unsigned token, so
            // no sign-in is needed for the calls that follow.
            var appState = container.Resolve<IAppStateService>();
            appState.OnboardingMode = OnboardingMode.BionyxMode;
            // Onboarding as "de" creates the owner's system, which becomes current for the
            // function and device calls.
            appState.CurrentSystemId = (await container.Resolve<IServiceClientProvider<IUserServiceClient>>().ServiceClient.OnboardUserAsync("de")).OwnSystemId;
            // Registers the controller that will be replaced, serial ending 0001.
            Assert.True(await container.Resolve<IServiceClientProvider<IDeviceServiceClient>>().ServiceClient.CreateCombinationDeviceAsync(new CreateCombinationDeviceDTO
            {
                OwningChallenge = "challenge",
                DefaultFunctionName = "Door",
                CreateDeviceDTOs = { new CreateDeviceDTO { SerialNumber = "4500200125260001", Name = "Front door", DeviceType = DeviceTypeEnum.DLineController, NumOfRelays = 2 } },
            }));
            var functions = container.Resolve<IServiceClientProvider<IFunctionServiceClient>>().ServiceClient;
            // Before the replacement, the only function runs on the old controller.
            Assert.Equal("4500200125260001", (await functions.GetFunctionOverviewForCurrentSystemAsync()).Single().DeviceId);

            // The new unit, found and connected as the replacement finds it.
            var radio = new BleRadio();
            // The new unit carries a different serial, ending 0002, so the function's DeviceId
            // shows which controller owns it.
            using var device = FingerprintDeviceStandIn.PlugIn(radio, new FingerprintDeviceOptions { SerialNumber = "4500200125260002" });
            var connection = FingerprintDeviceLinkTests.ConnectionTo(radio, device);
            // Connected for onboarding, the state a replacement finds the new unit in.
            await connection.ConnectForOnboardingAsync();
            var wizard = container.Resolve<IOnboardingWizard>();
            // Names the old controller as the one replaced. The empty secondary list means no
            // other units go with it.
            wizard.StateService.PrimaryReplacedDevice = new CreateDeviceDTO { SerialNumber = "4500200125260001", DeviceType = DeviceTypeEnum.DLineController };
            wizard.StateService.SecondaryReplacedDevice = new List<CreateDeviceDTO>();
            var viewModel = app.OnMainThread(() => container.Resolve<ConnectAndReplaceToCloudPageViewModel>());
            // The private CreateDevicesAsync is called by reflection with the live connection,
            // skipping the page's navigation.
            await (Task)typeof(ConnectAndReplaceToCloudPageViewModel).GetMethod("CreateDevicesAsync", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(viewModel, new object[] { connection });

            // Single again: the function moved to the new serial and was not duplicated.
            Assert.Equal("4500200125260002", (await functions.GetFunctionOverviewForCurrentSystemAsync()).Single().DeviceId);
        }

        /// <summary>
        /// A replaced reader whose standby brightness is not the default gets it, and the brightness
        /// derived from it as its not-signaling brightness, as the signaling page sets them.
        /// </summary>
        [Fact]
        public async Task ReplacedReaderGetsTheDerivedBrightnessAsItsNotSignalingBrightness()
        {
            // Both proxies are ReplacedReader, but each is its own instance; only the commands
            // proxy records signaling, which is why it is cast at the end.
            var reader = DispatchProxy.Create<IDeviceServiceClient, ReplacedReader>();
            var commands = DispatchProxy.Create<IEncryptedCommandsServiceClient, ReplacedReader>();
            // Every other dependency is a NothingProxy, so only the two ReplacedReader proxies
            // shape the result.
            var replacement = new DeviceReplacementService(new LocalModeJobTests.Provided<IDeviceServiceClient>(reader), DispatchProxy.Create<IDeviceRulesServiceClient, WebhookJobTests.NothingProxy>(),
                DispatchProxy.Create<IDeviceDeleteService, WebhookJobTests.NothingProxy>(), new LocalModeJobTests.Provided<IEncryptedCommandsServiceClient>(commands),
                DispatchProxy.Create<ISessionStorageService, WebhookJobTests.NothingProxy>(), NullLogger<DeviceReplacementService>.Instance);

            // Called with the new serial and one other serial.
            await replacement.ApplyPostReplacementActionAsync("4500200125260002", new[] { "4500190125260002" });

            // The list is compared in order: standby at 60, then not-signaling at 85, the derived
            // brightness.
            Assert.Equal(new[] { (SignalingState.Standby, 60u), (SignalingState.NotSignaling, 85u) }, ((ReplacedReader)(object)commands).Signaling);
        }

        /// <summary>
        /// A device whose replacement info asks for a standby brightness of 60; the signaling settings
        /// sent to it are kept.
        /// </summary>
        public class ReplacedReader : WebhookJobTests.NothingProxy
        {
            /// <summary>
            /// Each (state, brightness) pair in the order SetSignalizationSettingAsync received
            /// them.
            /// </summary>
            public List<(SignalingState, uint)> Signaling { get; } = new List<(SignalingState, uint)>();

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                switch (targetMethod.Name)
                {
                    // Echoes the requested id and reports API version 11 and a replacement standby
                    // brightness of 60.
                    case nameof(IDeviceServiceClient.GetDeviceDetailsAsync):
                        return Task.FromResult(new DeviceDetailsDTO { Id = (string)args[0], FirmwareAppApiVersion = 11, ReplacementInfo = new DeviceReplacementInfoDTO { StandbyBrightness = 60 } });
                    case nameof(IEncryptedCommandsServiceClient.SetSignalizationSettingAsync):
                        // The third and fourth arguments are taken as the signaling state and
                        // brightness; the call always reports success.
                        Signaling.Add(((SignalingState)args[2], (uint)args[3]));
                        return Task.FromResult(true);
                    default:
                        // Every other call gets NothingProxy's answer.
                        return base.Invoke(targetMethod, args);
                }
            }
        }

        /// <summary>
        /// Hands out a single HttpClient on every GetClient call; every request through it carries
        /// the token as a Bearer authorization header.
        /// </summary>
        private sealed class Signed : IHttpClientProvider
        {
            private readonly HttpClient client = new HttpClient();

            public Signed(string token) => client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

            public HttpClient GetClient() => client;
        }
    }
}
