/*
 * Checks what three views show: a log entry's identifier text for a smartphone access, the set of
 * fingers the fingerprint overview offers, and the error page's text and serial number after a
 * failed onboarding step. The last two resolve from the global container on the app's main thread.
 */
using System;
using System.Linq;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Views.AccessProperty.Manage;
using callerio.biOnyx.Mobile.Views.Logs;
using callerio.biOnyx.Mobile.Views.Onboarding.ErrorInfo;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;
using callerio.biOnyx.Shared.Models.DTO.Log;
using callerio.biOnyx.Tests.Device;
using callerio.biOnyx.Tests.Start;
using FingerprintDevice;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using Shiny.BluetoothLE.Radio;
using Xamarin.Forms;
using Xunit;

namespace callerio.biOnyx.Tests.Mobile
{
    /// <summary>What pages show: a log entry's identifier, the fingers offered, the error page after a failed step.</summary>
    [Collection(nameof(StartedApp))]
    public class PageTextJobTests : IClassFixture<StartedApp>
    {
        readonly StartedApp app;

        public PageTextJobTests(StartedApp app) => this.app = app;

        [Fact]
        public void ALogEntryOfThePhoneNamesItsIdentifierAsASmartphone()
        {
            // Only the access type and the function name are set, so the identifier text can come
            // only from the access type.
            var entry = new LogsOverviewViewModel(new LogOverviewDTO { AccessPropertyType = AccessPropertyTypeEnum.Smartphone, FunctionName = "Front door" });

            Assert.Equal(Translations.Smartphone, entry.IdentifierText);
        }

        [Fact]
        public void TheFingerListOffersTheFingersAndTheUnknownDefaultOnly()
        {
            var offered = app.OnMainThread(() =>
            {
                var viewModel = ContainerLocator.Container.Resolve<FingerPrintOverviewPageViewModel>();
                // The initialize task is discarded, and SelectableFingers is read right after it
                // starts.
                _ = viewModel.InitializeAsync(new NavigationParameters());
                return viewModel.SelectableFingers;
            });

            // Range(-5, 11) gives -5 through 5; dropping 0 leaves ten identifiers, and
            // UnknownEmDefault makes eleven. Both sides are ordered, so the order offered doesn't
            // matter but the count does.
            var fingers = Enumerable.Range(-5, 11).Where(i => i != 0).Select(i => (FingerIdentifier)i).Append(FingerIdentifier.UnknownEmDefault);
            Assert.Equal(fingers.OrderBy(f => f), offered.OrderBy(f => f));
        }

        /// <summary>The error page takes the step that failed and the device's serial number, as onboarding hands them over.</summary>
        [Fact]
        public void TheErrorPageShowsTheFailedStepAndTheDevice()
        {
            var radio = new BleRadio();
            using var device = FingerprintDeviceStandIn.PlugIn(radio);
            var connection = FingerprintDeviceLinkTests.ConnectionTo(radio, device);

            var viewModel = app.OnMainThread(() =>
            {
                var page = (Page)ContainerLocator.Container.Resolve(typeof(object), nameof(ErrorInfoPage));
                // With autowiring on, Prism's ViewModelLocator sets the page's BindingContext to
                // its view model, which is read back below.
                ViewModelLocator.SetAutowireViewModel(page, true);
                // The connection is selected before OnNavigatedTo runs, so the view model can take
                // the serial number from this device.
                ContainerLocator.Container.Resolve<IOnboardingWizard>().StateService.SelectedDevice = connection;
                var shown = (ErrorInfoPageViewModel)page.BindingContext;
                shown.OnNavigatedTo(new NavigationParameters { { "DeviceConnectionState", "Connect to network" } });
                return shown;
            });
            // Waits for the loop to go idle so that work queued by OnNavigatedTo has run before
            // the texts are read.
            app.Loop.WaitIdle();

            Assert.Equal(string.Format(Translations.ErrorOccuredAt, "Connect to network"), viewModel.InfoText);
            Assert.Equal(device.SerialNumber, viewModel.SerialNumbers);
        }
    }
}
