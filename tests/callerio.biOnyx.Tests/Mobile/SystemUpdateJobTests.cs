using System;
using System.Reflection;
using System.Threading.Tasks;
using callerio.biOnyx.Host;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.FormsServices.FirmwareUpdate;
using callerio.biOnyx.Mobile.FormsServices.Navigation;
using callerio.biOnyx.Mobile.Views.Device.Search;
using callerio.biOnyx.Mobile.Views.Device.Update;
using callerio.biOnyx.Tests.Start;
using Prism.Ioc;
using Prism.Navigation;
using Xunit;

namespace callerio.biOnyx.Tests.Mobile
{
    [Collection(nameof(StartedApp))]
    public class SystemUpdateJobTests : IClassFixture<StartedApp>
    {
        readonly StartedApp app;

        public SystemUpdateJobTests(StartedApp app) => this.app = app;

        /// <summary>Done after the system update from the local-mode settings searches the set-up device to reconnect to, not a device to onboard.</summary>
        [Fact]
        public void DoneAfterTheSystemUpdateReconnects()
        {
            app.OnMainThread(() => ContainerLocator.Container.Resolve<INavigationServiceExt>()
                .NavigateAsync("UpdateResultPage", new NavigationParameters { { "FirmwareUpdateType", FirmwareUpdateType.BleUpdate } }));
            app.Loop.WaitIdle(1000, 30000);

            app.OnMainThread(() =>
            {
                ((UpdateResultPageViewModel)PageText.CurrentPage().BindingContext).DoneCommand.Execute(null);
                return 0;
            });
            app.Loop.WaitIdle(1000, 30000);

            Assert.Equal("SearchDeviceForReconnectPage", app.OnMainThread(() => PageText.CurrentPage().GetType().Name));

            // The search is left as the page's exit leaves it, so the shared app reconnects to nothing afterwards.
            app.OnMainThread(() => (Task)typeof(SearchDevicePageBaseViewModel).GetMethod("CleanupAsync", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(PageText.CurrentPage().BindingContext, null)).Wait(TimeSpan.FromSeconds(30));
            ContainerLocator.Container.Resolve<IAppStateService>().ReconnectRequired = false;
        }
    }
}
