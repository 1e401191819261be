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
using callerio.biOnyx.Mobile.Core.Services.Function;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Views.Onboarding.ConnectToNetwork;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Tests.Cloud;
using callerio.biOnyx.Tests.Device;
using callerio.biOnyx.Tests.Start;
using CloudApi;
using FingerprintDevice;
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
            var appState = container.Resolve<IAppStateService>();
            appState.OnboardingMode = OnboardingMode.BionyxMode;
            appState.CurrentSystemId = (await container.Resolve<IServiceClientProvider<IUserServiceClient>>().ServiceClient.OnboardUserAsync("de")).OwnSystemId;
            Assert.True(await container.Resolve<IServiceClientProvider<IDeviceServiceClient>>().ServiceClient.CreateCombinationDeviceAsync(new CreateCombinationDeviceDTO
            {
                OwningChallenge = "challenge",
                DefaultFunctionName = "Door",
                CreateDeviceDTOs = { new CreateDeviceDTO { SerialNumber = "4500200125260001", Name = "Front door", DeviceType = DeviceTypeEnum.DLineController, NumOfRelays = 2 } },
            }));
            var functions = container.Resolve<IServiceClientProvider<IFunctionServiceClient>>().ServiceClient;
            // Before the replacement, the single function runs on the old controller.
            Assert.Equal("4500200125260001", (await functions.GetFunctionOverviewForCurrentSystemAsync()).Single().DeviceId);

            // The new unit, found and connected as the replacement finds it.
            var radio = new BleRadio();
            using var device = FingerprintDeviceStandIn.PlugIn(radio, new FingerprintDeviceOptions { SerialNumber = "4500200125260002" });
            var connection = FingerprintDeviceLinkTests.ConnectionTo(radio, device);
            // The new unit is already connected when the page starts creating devices.
            await connection.ConnectForOnboardingAsync();
            var wizard = container.Resolve<IOnboardingWizard>();
            wizard.StateService.PrimaryReplacedDevice = new CreateDeviceDTO { SerialNumber = "4500200125260001", DeviceType = DeviceTypeEnum.DLineController };
            // An empty list means only the primary device is replaced.
            wizard.StateService.SecondaryReplacedDevice = new List<CreateDeviceDTO>();
            var viewModel = app.OnMainThread(() => container.Resolve<ConnectAndReplaceToCloudPageViewModel>());
            // CreateDevicesAsync is private, so it is found by name; renaming it breaks this test
            // only at run time.
            await (Task)typeof(ConnectAndReplaceToCloudPageViewModel).GetMethod("CreateDevicesAsync", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(viewModel, new object[] { connection });

            // After the replacement, the same single function names the new controller.
            Assert.Equal("4500200125260002", (await functions.GetFunctionOverviewForCurrentSystemAsync()).Single().DeviceId);
        }

        private sealed class Signed : IHttpClientProvider
        {
            private readonly HttpClient client = new HttpClient();

            public Signed(string token) => client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

            public HttpClient GetClient() => client;
        }
    }
}
