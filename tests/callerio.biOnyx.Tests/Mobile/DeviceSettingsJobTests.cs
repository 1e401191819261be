using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using callerio.biOnyx.Device.DeviceCommunication;
using callerio.biOnyx.Device.DeviceCommunication.SerialProtocol;
using callerio.biOnyx.Device.DeviceCommunication.Streams;
using callerio.biOnyx.Mobile.Controls.ListItems;
using callerio.biOnyx.Mobile.Views.Device.Edit;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Tests.Start;
using Prism.Ioc;
using Xamarin.Forms;
using XF.Material.Forms.UI;
using Xunit;
using static callerio.biOnyx.Tests.Start.StartedApp;

namespace callerio.biOnyx.Tests.Mobile
{
    [Collection(nameof(StartedApp))]
    public class DeviceSettingsJobTests : IClassFixture<StartedApp>
    {
        readonly StartedApp app;

        public DeviceSettingsJobTests(StartedApp app) => this.app = app;

        /// <summary>A name typed into the device name field of EditDevicePage reaches the view model that saves it.</summary>
        [Fact]
        public void NameTypedOnEditDevicePageReachesTheViewModel()
        {
            var deviceName = app.OnMainThread(() =>
            {
                var viewModel = ContainerLocator.Container.Resolve<EditDevicePageViewModel>();
                viewModel.DeviceName = "Front door";
                var view = new ListItemView { ListItems = new[] { viewModel.DeviceItem } };
                var field = Descendants(view).OfType<MaterialTextField>().Single();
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
            using var stream = new StreamFromIStreamInferface(link) { ReadTimeout = 50 };
            var buffer = new byte[4];
            var read = stream.ReadAsync(buffer, 0, buffer.Length);
            await Task.Delay(300);
            link.Receive(new byte[] { 1, 2, 3 });
            Assert.Equal(3, await read.WaitAsync(TimeSpan.FromSeconds(5)));
        }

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
    }
}
